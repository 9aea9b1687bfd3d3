/*
 * Fills a dynadimmer view model with fixed flags and device-reported settings, then seeds its
 * schedule with two fixed scenes. The public entry checks that the model exists and is a
 * DynadimmerViewModelData. It then applies the fixed flags before the device properties, so a
 * device value for override replaces the version-based one. Scene seeding runs whether or not
 * properties are present, and it reads ClipToMinDimLevel and MinDimLevel after the device values
 * are applied.
 */
using DeviceLayerInterface;
using DeviceLayerInterface.FeatureProperties;
using FeatureDynadimmer;
using FeatureGenerics.ViewModel;
using System;

static class DynadimPropertyMapper
{
    #region Data to Model

    /// <summary>
    /// Throws ArgumentException for a null model and InvalidCastException naming the feature id for
    /// any other view model type; properties may be null or of another type, in which case only the
    /// flags and scenes are applied.
    /// </summary>
    internal static void ApplyToViewModel(IDeviceProperties properties, FeatureViewModel model)
    {
        if (model == null)
        {
            throw new ArgumentException(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelIsNull);
        }

        var dynadimModel = model as DynadimmerViewModelData;
        if (dynadimModel == null)
        {
            throw new InvalidCastException(string.Format(FeatureGenerics.FeatureGenericStrings.Validator_ViewModelTypeIncorrect, model.FeatureId));
        }

        ApplyToViewModel(dynadimModel);
        ApplyToViewModel(properties as IPropertiesDynadimmer, dynadimModel);
    }

    private static void ApplyToViewModel(DynadimmerViewModelData model)
    {
        // Override is only switched on for feature version 2 and above; lower versions keep
        // whatever HasOverride already holds.
        if (model.FeatureVersion >= 2)
            model.HasOverride = true;
        model.HasFadeTime = true;

        model.FillStartOfGraph = true;
    }

    private static void ApplyToViewModel(IPropertiesDynadimmer properties, DynadimmerViewModelData model)
    {
        // Each nullable device value is copied only when set, so absent values leave the model's
        // current ones.
        if (properties != null)
        {
            if (properties.ShowTimeBased != null)
                model.TimeBasedType = (DynadimTimeBased)properties.ShowTimeBased;
            if (properties.ShowOverride != null)
                model.HasOverride = (bool)properties.ShowOverride;
            if (properties.DynadimMaxNumberOfScenes != null)
                model.MaxNumberOfScenes = (int)properties.DynadimMaxNumberOfScenes;
            if (properties.MinimumDimLevel != null)
                model.MinDimLevel.Value = (int)properties.MinimumDimLevel;
            if (properties.ClipToMinDimLevel != null)
                model.ClipToMinDimLevel = (bool)properties.ClipToMinDimLevel;
        }

        // Existing scenes are dropped first so repeated calls don't accumulate entries.
        model.Schedule.Parameters.Clear();
        DynadimScene scene;

        scene = new DynadimScene();
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, 0, 0, 0, 0);
        scene.FadeTime.Value = 87;
        // With clipping on, the first scene starts at the minimum dim level; otherwise it starts
        // at 1.
        scene.DimLevel.Value = model.ClipToMinDimLevel ? model.MinDimLevel.Value : 1;
        model.Schedule.Parameters.Add(scene);

        scene = new DynadimScene();
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, LookupTable.GetIntItem(12), 0, 0, 0);
        scene.FadeTime.Value = 87;
        scene.DimLevel.Value = 85;
        model.Schedule.Parameters.Add(scene);
    }
    #endregion
}
