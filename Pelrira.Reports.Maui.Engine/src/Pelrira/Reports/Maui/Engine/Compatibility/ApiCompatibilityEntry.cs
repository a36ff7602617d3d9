/*
 * Immutable record pairing two member names with a compatibility status and free-text notes.
 */
namespace Pelrira.Reports.Maui.Engine.Compatibility;

public sealed record ApiCompatibilityEntry(string FrameworkMember, string MauiMember,
    ApiCompatibilityStatus Status, string Notes);
