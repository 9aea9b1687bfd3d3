/*
 * Holds a number, label, level and update time for one entry.
 */
using System;

class CatalogEntry
{
    public int Number { get; set; }
    public string Label { get; set; }
    public int Level { get; set; }
    public DateTime Updated { get; set; }
}
