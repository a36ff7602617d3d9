/*
 * Decides whether unsaved edits may be dropped, for example before closing: a clean state passes
 * at once, otherwise the user's choice decides.
 */
using Buffers;

namespace Pelrira.Reports.Maui.Engine.Editing;

public static class UnsavedChangesPolicy
{
    public static async Task<bool> CanDiscardOrCloseAsync(
        bool isDirty,
        Func<Task<UnsavedChangesChoice>> chooseAsync,
        Func<Task<bool>> saveAsync)
    {
        Helpers.ThrowIfNull(chooseAsync, null);
        Helpers.ThrowIfNull(saveAsync, null);

        if (!isDirty)
        {
            return true;
        }

        var choice = await chooseAsync();
        // Save passes only if saveAsync reports true; Discard passes; any other choice, such as
        // cancelling, blocks.
        return choice switch
        {
            UnsavedChangesChoice.Save => await saveAsync(),
            UnsavedChangesChoice.Discard => true,
            _ => false,
        };
    }
}
