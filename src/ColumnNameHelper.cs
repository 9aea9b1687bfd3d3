using System.Globalization;

/// <summary>
/// Names the plug-in's hidden strings (table columns, value names, catalog labels) by id. Each id
/// gives one stable token, so every use of an id names the same column.
/// </summary>
internal static class ColumnNameHelper
{
    internal static string jt(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
