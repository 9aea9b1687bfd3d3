using System.Collections.Generic;
using System.Data;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using Dynadim = Utility.FeatureSet.Dynadim;

/// <summary>
/// Converts stored feature data between the feature versions.
/// </summary>
class FeatureConverter : IFeatureConversion
{
    /// <summary>
    /// This routine indicates if a conversion is possible.
    /// </summary>
    /// <param name="data">The data on the target is in this data object.</param>
    /// <param name="targetVersion">The version to convert to.</param>
    /// <returns>true if a conversion is possible.</returns>
    public bool ConversionPossible(FeatureData data, int targetVersion)
    {
        // The accepted range is bounded by table items 0 and 3 for both the stored version and the
        // target; anything outside makes ConvertData unsupported.
        if (data.FeatureVersion < LookupTable.GetIntItem(0))
            return false;
        if (data.FeatureVersion > LookupTable.GetIntItem(3))
            return false;
        if (targetVersion < LookupTable.GetIntItem(0))
            return false;
        return targetVersion <= LookupTable.GetIntItem(3);
    }

    /// <summary>
    /// This routine converts the given version to a higher or lower number.
    /// </summary>
    /// <param name="data">The data on the target is in this data object.</param>
    /// <param name="targetVersion">The version to convert to.</param>
    /// <param name="warnings">Add any warning to this list. Paramters might have changed values if selections are impossible.</param>
    public void ConvertData(FeatureData data, int targetVersion, List<string> warnings)
    {
        // Equal versions fall through both branches, so the data is left untouched.
        if (data.FeatureVersion < targetVersion)
            ConvertUp(data, targetVersion);
        else if (data.FeatureVersion > targetVersion)
            ConvertDown(data, targetVersion);
    }
    static private void ConvertUp(FeatureData data, int targetVersion)
    {
        // The steps run in sequence on the same object: each one rewrites FeatureVersion, so the
        // next test sees the new version and several steps can chain in a single call. Reordering
        // these tests would stop the chain.
        if (data.FeatureVersion == LookupTable.GetIntItem(0))
            Version2(data);
        // Each later step also checks the target, so an upgrade stops once the requested version
        // is reached.
        if ((data.FeatureVersion == LookupTable.GetIntItem(2)) && (targetVersion > LookupTable.GetIntItem(2)))
            Version3(data);
        if ((data.FeatureVersion == LookupTable.GetIntItem(4)) && (targetVersion > LookupTable.GetIntItem(4)))
            Version4(data);
    }
    static private void ConvertDown(FeatureData data, int targetVersion)
    {
        // Downgrades chain the same way in reverse order, item 3 to 4 to 2 to 0, each step gated
        // on the target being lower.
        if (data.FeatureVersion == LookupTable.GetIntItem(3))
            DownToVersion3(data);
        if ((data.FeatureVersion == LookupTable.GetIntItem(4)) && (targetVersion < LookupTable.GetIntItem(4)))
            DownToVersion2(data);
        if ((data.FeatureVersion == LookupTable.GetIntItem(2)) && (targetVersion < LookupTable.GetIntItem(2)))
            DownToVersion1(data);
    }
    static private void Version2(FeatureData data)
    {
        // The version is set before the early return, so data that already holds an override item
        // is still marked as upgraded.
        data.FeatureVersion = LookupTable.GetIntItem(2);
        // Skipping an existing entry keeps user settings and avoids the duplicate-key exception
        // Dictionary.Add would throw.
        if (data.ItemData.ContainsKey(Dynadim.Override))
            return;

        // The default override is a one-column, one-row boolean table holding false, named after
        // the override item.
        DataTable ovrTable = new DataTable(Dynadim.Override);
        ovrTable.Columns.Add(Dynadim.Override, typeof(bool));
        ovrTable.Rows.Add(false);

        FeatureItemData itemData;
        itemData = new FeatureItemData();
        itemData.ItemName = Dynadim.Override;
        itemData.FeatureData = ovrTable;
        data.ItemData.Add(itemData.ItemName, itemData);
    }
    static private void Version3(FeatureData data)
    {
        data.FeatureVersion = LookupTable.GetIntItem(4);
    }
    static private void Version4(FeatureData data)
    {
        data.FeatureVersion = LookupTable.GetIntItem(3);
    }
    static private void DownToVersion3(FeatureData data)
    {
        data.FeatureVersion = LookupTable.GetIntItem(4);
    }
    static private void DownToVersion2(FeatureData data)
    {
        data.FeatureVersion = LookupTable.GetIntItem(2);
    }
    static private void DownToVersion1(FeatureData data)
    {
        data.FeatureVersion = LookupTable.GetIntItem(0);
    }
}
