/*
 * Prints a MauiPrintDocument asynchronously using job options, with optional cancellation.
 */
namespace Pelrira.Reports.Maui.Engine.Printing;

public interface IPrintGraphicsDevice
{
    Task PrintAsync(
        MauiPrintDocument document,
        PrintJobOptions options,
        CancellationToken cancellationToken = default);
}
