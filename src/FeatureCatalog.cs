/*
 * Builds a fresh list of 62 CatalogEntry objects in a fixed order, one per Add call. Each entry's
 * Number and Level are read from LookupTable.GetIntItem by index, and its Label comes from
 * ColumnNameHelper.jt called with a numeric argument. The entry values therefore depend entirely
 * on those two helpers. Nothing is cached, so every call to BuildCatalog runs all the lookups
 * again and returns a new list. No entry has its Updated property assigned.
 */
using System.Collections.Generic;

/// <summary>
/// Builds the initial set of catalog entries.
/// </summary>
static class FeatureCatalog
{
    /// <summary>
    /// Returns a new list of new objects on every call, so a caller that edits the result does not
    /// affect later calls. The order of the Add calls below is the order of the list, which matters
    /// to any caller that reads entries by position. Nothing here sorts the entries or removes
    /// duplicates.
    /// </summary>
    static public List<CatalogEntry> BuildCatalog()
    {
        // Local list that is filled in place and returned unchanged at the end.
        List<CatalogEntry> defList = new List<CatalogEntry>();
        // Each initializer makes two GetIntItem calls and one jt call. For this entry, Number is
        // the item at index 2 and Level is the item at index 8. Updated is never assigned in any
        // initializer, so it keeps default(DateTime), which is DateTime.MinValue.
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(2), Label = ColumnNameHelper.jt(30536), Level = LookupTable.GetIntItem(8) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(4), Label = ColumnNameHelper.jt(30555), Level = LookupTable.GetIntItem(9) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(3), Label = ColumnNameHelper.jt(30627), Level = LookupTable.GetIntItem(10) });
        // Level index 8 appears here, above, and again further down, so several entries share one
        // level value. Each entry uses a different Number index. Whether two Numbers actually
        // collide depends only on the values GetIntItem returns, and this method does not check.
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(11), Label = ColumnNameHelper.jt(30343), Level = LookupTable.GetIntItem(8) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(12), Label = ColumnNameHelper.jt(30351), Level = LookupTable.GetIntItem(13) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(14), Label = ColumnNameHelper.jt(30359), Level = LookupTable.GetIntItem(15) });
        // Index 13 is a Level index above and a Number index here. Number and Level both come from
        // the same GetIntItem method, so changing one item behind that lookup can change a Number
        // and a Level at once.
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(13), Label = ColumnNameHelper.jt(30622), Level = LookupTable.GetIntItem(16) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(17), Label = ColumnNameHelper.jt(30705), Level = LookupTable.GetIntItem(18) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(7), Label = ColumnNameHelper.jt(30668), Level = LookupTable.GetIntItem(12) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(6), Label = ColumnNameHelper.jt(29942), Level = LookupTable.GetIntItem(19) });
        // Level index 1 is used by this entry and by one further down. Indices are passed to
        // GetIntItem unchanged, so any range check on them belongs to that helper, not to this
        // method.
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(20), Label = ColumnNameHelper.jt(29951), Level = LookupTable.GetIntItem(1) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(21), Label = ColumnNameHelper.jt(30496), Level = LookupTable.GetIntItem(22) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(23), Label = ColumnNameHelper.jt(30065), Level = LookupTable.GetIntItem(24) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(25), Label = ColumnNameHelper.jt(30018), Level = LookupTable.GetIntItem(26) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(27), Label = ColumnNameHelper.jt(30035), Level = LookupTable.GetIntItem(28) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(22), Label = ColumnNameHelper.jt(30569), Level = LookupTable.GetIntItem(26) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(29), Label = ColumnNameHelper.jt(30577), Level = LookupTable.GetIntItem(1) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(30), Label = ColumnNameHelper.jt(30528), Level = LookupTable.GetIntItem(13) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(31), Label = ColumnNameHelper.jt(30190), Level = LookupTable.GetIntItem(8) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(32), Label = ColumnNameHelper.jt(30155), Level = LookupTable.GetIntItem(30) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(33), Label = ColumnNameHelper.jt(30196), Level = LookupTable.GetIntItem(19) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(34), Label = ColumnNameHelper.jt(30094), Level = LookupTable.GetIntItem(30) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(35), Label = ColumnNameHelper.jt(30183), Level = LookupTable.GetIntItem(36) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(19), Label = ColumnNameHelper.jt(30102), Level = LookupTable.GetIntItem(11) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(37), Label = ColumnNameHelper.jt(30372), Level = LookupTable.GetIntItem(35) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(38), Label = ColumnNameHelper.jt(30392), Level = LookupTable.GetIntItem(34) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(39), Label = ColumnNameHelper.jt(30399), Level = LookupTable.GetIntItem(40) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(41), Label = ColumnNameHelper.jt(30687), Level = LookupTable.GetIntItem(42) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(43), Label = ColumnNameHelper.jt(30259), Level = LookupTable.GetIntItem(32) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(44), Label = ColumnNameHelper.jt(30213), Level = LookupTable.GetIntItem(45) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(46), Label = ColumnNameHelper.jt(30163), Level = LookupTable.GetIntItem(34) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(47), Label = ColumnNameHelper.jt(30171), Level = LookupTable.GetIntItem(40) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(48), Label = ColumnNameHelper.jt(29741), Level = LookupTable.GetIntItem(13) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(49), Label = ColumnNameHelper.jt(30513), Level = LookupTable.GetIntItem(48) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(50), Label = ColumnNameHelper.jt(30524), Level = LookupTable.GetIntItem(51) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(52), Label = ColumnNameHelper.jt(30484), Level = LookupTable.GetIntItem(45) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(53), Label = ColumnNameHelper.jt(29793), Level = LookupTable.GetIntItem(50) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(54), Label = ColumnNameHelper.jt(29814), Level = LookupTable.GetIntItem(53) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(55), Label = ColumnNameHelper.jt(29762), Level = LookupTable.GetIntItem(25) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(15), Label = ColumnNameHelper.jt(30335), Level = LookupTable.GetIntItem(14) });
        // Entries are not grouped or sorted by index. This entry uses Number index 24, which
        // appeared earlier as a Level index, and the list keeps this interleaved order.
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(24), Label = ColumnNameHelper.jt(30292), Level = LookupTable.GetIntItem(56) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(57), Label = ColumnNameHelper.jt(30299), Level = LookupTable.GetIntItem(49) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(58), Label = ColumnNameHelper.jt(30234), Level = LookupTable.GetIntItem(21) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(59), Label = ColumnNameHelper.jt(30306), Level = LookupTable.GetIntItem(41) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(60), Label = ColumnNameHelper.jt(30322), Level = LookupTable.GetIntItem(61) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(62), Label = ColumnNameHelper.jt(30117), Level = LookupTable.GetIntItem(63) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(64), Label = ColumnNameHelper.jt(30124), Level = LookupTable.GetIntItem(65) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(36), Label = ColumnNameHelper.jt(30133), Level = LookupTable.GetIntItem(58) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(66), Label = ColumnNameHelper.jt(29769), Level = LookupTable.GetIntItem(14) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(67), Label = ColumnNameHelper.jt(29861), Level = LookupTable.GetIntItem(51) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(68), Label = ColumnNameHelper.jt(29876), Level = LookupTable.GetIntItem(69) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(70), Label = ColumnNameHelper.jt(29747), Level = LookupTable.GetIntItem(39) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(71), Label = ColumnNameHelper.jt(29759), Level = LookupTable.GetIntItem(72) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(73), Label = ColumnNameHelper.jt(29711), Level = LookupTable.GetIntItem(2) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(74), Label = ColumnNameHelper.jt(30646), Level = LookupTable.GetIntItem(22) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(75), Label = ColumnNameHelper.jt(30597), Level = LookupTable.GetIntItem(25) });
        // This is the only entry whose Level is a literal rather than a lookup. Level is set
        // directly to -1 whatever LookupTable holds, so a negative Level reaches every caller of
        // BuildCatalog through this entry.
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(76), Label = ColumnNameHelper.jt(30610), Level = -1 });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(77), Label = ColumnNameHelper.jt(29883), Level = LookupTable.GetIntItem(33) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(78), Label = ColumnNameHelper.jt(29841), Level = LookupTable.GetIntItem(44) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(79), Label = ColumnNameHelper.jt(29922), Level = LookupTable.GetIntItem(65) });
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(80), Label = ColumnNameHelper.jt(30367), Level = LookupTable.GetIntItem(31) });
        // This is the last of the 62 entries. Adding a new entry after this line appends it at the
        // end, while inserting one higher up shifts every later position by one.
        defList.Add(new CatalogEntry{ Number = LookupTable.GetIntItem(81), Label = ColumnNameHelper.jt(30443), Level = LookupTable.GetIntItem(82) });

        // Returns the filled list. Its count is 62 on every call, because no Add is conditional
        // and nothing is removed.
        return defList;
    }
}
