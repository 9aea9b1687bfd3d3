/*
 * Prepares a dynadimmer view model for a schedule without fade times or an enabled switch, with a
 * bounded midnight offset, then replaces its schedule with five preset scenes. The public entry
 * validates the model the same way as the property mapper, casts the device properties, and hands
 * both to the private overload. Flags and the offset range are set before device values, and
 * HasEnabled is forced off after them.
 */
using DeviceLayerInterface;
using DeviceLayerInterface.FeatureProperties;
using FeatureDynadimmer;
using FeatureGenerics.ViewModel;
using System;

static class DynadimScheduleMapper
{
    #region Data to Model

    /// <summary>
    /// A null model raises ArgumentException and a non-dynadimmer model raises
    /// InvalidCastException; properties of any other type arrive as null.
    /// </summary>
    internal static void ApplyDeviceProperties(IDeviceProperties properties, FeatureViewModel model)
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

        ApplyDeviceProperties(properties as IPropertiesDynadimmer, dynadimModel);
    }

    private static void ApplyDeviceProperties(IPropertiesDynadimmer properties, DynadimmerViewModelData model)
    {
        model.HasFadeTime = false;
        model.FillStartOfGraph = false;

        // The midnight offset is limited to -83 through 84 regardless of device properties.
        model.MidnightOffset.Min = -83;
        model.MidnightOffset.Max = 84;

        // Unlike the property mapper, this overload reads neither the scene count nor the clip
        // flag from the device.
        if (properties != null)
        {
            if (properties.ShowTimeBased != null)
                model.TimeBasedType = (DynadimTimeBased)properties.ShowTimeBased;
            if (properties.ShowOverride != null)
                model.HasOverride = (bool)properties.ShowOverride;
            if (properties.MinimumDimLevel != null)
                model.MinDimLevel.Value = (int)properties.MinimumDimLevel;
        }
        model.HasEnabled = false;

        // No FadeTime is assigned to these scenes, and they span two calendar days of
        // DEFAULT_YEAR: two fall on the first day and three on the second.
        model.Schedule.Parameters.Clear();
        DynadimScene scene;

        scene = new DynadimScene();
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, LookupTable.GetIntItem(25), 0, 0, 0);
        scene.DimLevel.Value = 85;
        model.Schedule.Parameters.Add(scene);

        scene = new DynadimScene();
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 1, LookupTable.GetIntItem(33), 0, 0, 0);
        scene.DimLevel.Value = 88;
        model.Schedule.Parameters.Add(scene);

        scene = new DynadimScene();
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, 1, 0, 0, 0);
        scene.DimLevel.Value = 44;
        model.Schedule.Parameters.Add(scene);

        scene = new DynadimScene();
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, 3, 43, 0, 0);
        scene.DimLevel.Value = 67;
        model.Schedule.Parameters.Add(scene);

        scene = new DynadimScene();
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, 2, LookupTable.GetIntItem(11), LookupTable.GetIntItem(43), 0, 0);
        scene.DimLevel.Value = 89;
        model.Schedule.Parameters.Add(scene);
    }
    #endregion
}
