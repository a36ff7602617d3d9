/*
 * Carries the result of one save request: the outcome, the remaining trial saves (null when saves
 * are not counted), an optional store diagnostic and any write error.
 */
using System;

namespace Pelrira.Reports.Wpf.Designer;

internal enum DesignerSaveOutcome { Saved,Denied,Cancelled,Failed }

/// <summary>Outcome of preparing one save request.</summary>
internal sealed record DesignerSaveResult(
    DesignerSaveOutcome Outcome,
    int? Remaining,
    string? Diagnostic=null,
    Exception? Error=null);
