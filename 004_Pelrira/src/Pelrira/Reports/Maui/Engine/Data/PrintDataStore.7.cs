namespace Pelrira.Reports.Maui.Engine.Data;

public static partial class PrintDataStore
{
}
