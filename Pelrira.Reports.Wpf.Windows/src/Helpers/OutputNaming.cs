/*
 * Appends a resource separator and the bare file name of dataPath to a name; a null, empty or
 * whitespace path leaves it unchanged.
 */
using System.IO;

using App.Resources;

namespace Helpers
{
    internal static class OutputNaming
    {
        internal static string AppendDataFileName(string name, string dataPath)
        {
            if (string.IsNullOrWhiteSpace(dataPath) == false)
            {
                return name + ResourceStrings.Text210() + Path.GetFileName(dataPath);
            }

            return name;
        }
    }
}
