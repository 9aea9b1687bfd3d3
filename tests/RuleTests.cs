/*
 * Checks, one at a time, the rules the end-to-end jobs rest on: conversion between feature
 * versions, schedule validation and correction, range checks in the scripts before anything is
 * sent, the shared flag byte, midnight limits and refused file loads. Most tests build a model
 * directly through Model or start a Host from inline driver text. They then assert on status
 * messages, on scene strings from JobTests.Scenes, or on the driver log and memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DeviceLayerInterface;
using FeatureDynadimmer;
using FeatureGenerics.DataHandler;
using FeatureGenerics.ViewModel;
using Utility;
using Xunit;
using static JobTests;

/// <summary>The rules, branches and error paths the jobs rest on.</summary>
public class RuleTests
{
    /// <summary>
    /// Builds a dimmer model holding only the given scenes. Each is "HH:MM" or "HH:MM=level"; a
    /// leading + puts it on 2015-01-02 instead of 2015-01-01, and the level defaults to 50. For
    /// example, "+03:00=20" gives 2015-01-02 03:00 at level 20.
    /// </summary>
    private static DynadimmerViewModel Model(bool fillStartOfGraph, params string[] scenes)
    {
        var model = new DynadimmerViewModel(FeatureSet.Dynadim.FeatureId, FeatureSet.Dynadim.ShortName) { FillStartOfGraph = fillStartOfGraph };
        model.Schedule.Parameters.Clear();
        foreach (string scene in scenes)
        {
            // The + is trimmed before splitting, so "+01:00" splits into "01" and "00" and the day
            // comes from StartsWith alone.
            var parts = scene.TrimStart('+').Split(':', '=');
            var dynadimScene = new DynadimScene();
            dynadimScene.Time.Value = new DateTime(2015, 1, scene.StartsWith("+") ? 2 : 1, int.Parse(parts[0]), int.Parse(parts[1]), 0);
            dynadimScene.DimLevel.Value = parts.Length > 2 ? int.Parse(parts[2]) : 50;
            model.Schedule.Parameters.Add(dynadimScene);
        }
        return model;
    }

    /// <summary>
    /// Adds an Override item as a one-row, one-column bool table named after the item, the shape
    /// the converter checks read back through Rows[0][Override].
    /// </summary>
    private static FeatureData OverrideData(FeatureData data, bool value)
    {
        var table = new System.Data.DataTable(FeatureSet.Dynadim.Override);
        table.Columns.Add(FeatureSet.Dynadim.Override, typeof(bool));
        table.Rows.Add(value);
        data.ItemData.Add(FeatureSet.Dynadim.Override, new FeatureItemData { ItemName = FeatureSet.Dynadim.Override, FeatureData = table });
        return data;
    }

    [Fact]
    public void Converter_ChainsStopAtTheTargetAndOtherVersionsAreRefused()
    {
        var converter = new FeatureConverter();
        var data = new FeatureData(FeatureSet.Dynadim.FeatureId, null, 1);

        converter.ConvertData(data, 3, new List<string>());
        Assert.Equal(3, data.FeatureVersion);
        Assert.False((bool)data.ItemData[FeatureSet.Dynadim.Override].FeatureData.Rows[0][FeatureSet.Dynadim.Override]);
        data.FeatureVersion = 4;
        converter.ConvertData(data, 2, new List<string>());
        Assert.Equal(2, data.FeatureVersion);

        Assert.True(converter.ConversionPossible(new FeatureData("", null, 1), 4));
        Assert.False(converter.ConversionPossible(new FeatureData("", null, 0), 2));
        Assert.False(converter.ConversionPossible(new FeatureData("", null, 5), 2));
        Assert.False(converter.ConversionPossible(new FeatureData("", null, 2), 0));
        Assert.False(converter.ConversionPossible(new FeatureData("", null, 2), 5));
    }

    [Fact]
    public void Converter_KeepsTheOverrideItemOfVersionOneData()
    {
        var data = OverrideData(new FeatureData(FeatureSet.Dynadim.FeatureId, null, 1), true);
        new FeatureConverter().ConvertData(data, 2, new List<string>());
        Assert.Equal(2, data.FeatureVersion);
        Assert.True((bool)data.ItemData[FeatureSet.Dynadim.Override].FeatureData.Rows[0][FeatureSet.Dynadim.Override]);
    }

    [Fact]
    public void ValidateSchedule_FlagsEachSceneEarlierThanTheOneBeforeIt()
    {
        var model = Model(true, "15:00", "16:00", "15:30", "+01:00");
        model.Validate();
        Assert.Equal(new[] { true, true, false, true }, model.Schedule.Parameters.Select(s => s.IsValid));
        Assert.Equal(DynadimStrings.Error_CollidingScenesTimes, model.Schedule.Parameters[2].Time.StatusMessage);

        model = Model(true, "10:00", "16:00");
        model.Validate();
        Assert.False(model.Schedule.Parameters[0].IsValid);
    }

    [Fact]
    public void ValidateSchedule_CountChecksStopAtTheFirstFailure()
    {
        var model = Model(true, "15:00");
        model.NumberOfScenes = 6;
        model.Validate();
        Assert.Equal(DynadimStrings.Error_TooManySchedules, model.Schedule.StatusMessage);

        model = Model(true);
        model.Validate();
        Assert.Equal(DynadimStrings.Error_NoSchedules, model.Schedule.StatusMessage);

        model = Model(true, "15:00", "16:00", "17:00", "18:00", "19:00", "20:00");
        model.Validate();
        Assert.Equal(DynadimStrings.Error_TooManyScenesPerDevice, model.Schedule.StatusMessage);
        Assert.False(model.IsValid);
    }

    [Fact]
    public void ValidateSchedule_FirstSceneMustStartAtTheStartHourUnlessTheGraphStartIsFilled()
    {
        var model = Model(false, "16:00", "17:00");
        model.Validate();
        Assert.Equal(DynadimStrings.Error_WrongSceneStartTime, model.Schedule.StatusMessage);

        model = Model(true, "16:00", "17:00");
        model.Validate();
        Assert.True(model.IsValid);
    }

    [Fact]
    public void SortAndClip_TrimsFromTheEndMovesTimesIntoTheWindowAndSorts()
    {
        var model = Model(true, "20:00=150", "14:00", "10:00", "03:00", "16:00", "18:00");
        model.CorrectModelDelegate(model);
        Assert.Equal("2015-01-01 15:00=50/0,2015-01-01 16:00=50/0,2015-01-01 20:00=100/0,2015-01-02 03:00=50/0,2015-01-02 07:00=50/0", Scenes(model));
        model.Validate();
        Assert.True(model.IsValid);

        model = Model(false, "17:00", "20:00");
        model.CorrectModelDelegate(model);
        Assert.Equal("2015-01-01 15:00=50/0,2015-01-01 20:00=50/0", Scenes(model));
    }

    [Fact]
    public void DimmerScript_RefusesAnOutOfRangeSceneBeforeSendingAnyScene()
    {
        foreach (var scene in new[] { new DynadimScriptScene(256, 50, 18, 0), new DynadimScriptScene(0, 101, 18, 0), new DynadimScriptScene(0, 50, 24, 0), new DynadimScriptScene(0, 50, 18, 60) })
        {
            var host = StartText("dimmer", ScriptTypes.Dynadimmer, "");
            var script = (DynadimmerScriptBase)host.Script;
            Assert.Throws<ArgumentException>(() => script.SetScenes(new List<DynadimScriptScene> { new DynadimScriptScene(0, 50, 17, 0), scene }, host.Node, 5));
            Assert.Empty(host.Driver.Log);
        }
    }

    [Fact]
    public void DimmerScript_DropsEmptySlotsAndFlagsScenesOutOfIndexOrder()
    {
        var host = StartText("dimmer", ScriptTypes.Dynadimmer, "ShowTimeBased Never\nmem 201 4 0 0\nmem 202 5 0\nmem 203 93 0\nmem 201 7 3\n"
            + "queue 201 8 1 18 0 39 16 0 0\nqueue 201 8 2 254 254 0 0 0 0\nqueue 201 8 0 20 0 39 16 0 0\n");
        host.Run("read");
        Assert.Equal("2015-01-01 18:00=100/0,2015-01-01 20:00=100/0", Scenes(host.TempModel));
        Assert.True(host.Handler.RecoverableErrorDetectedDuringRead);
    }

    [Fact]
    public void SceneController_WritingOneFlagKeepsTheOther()
    {
        var host = StartText("dimmer", ScriptTypes.DynadimmerOutput, "mem 201 7 0\n");
        var script = (DynadimSceneController)host.Script;

        script.SetTimeBased(true, host.Node);
        Assert.Equal(1, host.Driver.Memory[(201, 7)]);
        script.SetOverrideEnabled(false, host.Node);
        Assert.Equal(3, host.Driver.Memory[(201, 7)]);
        script.SetTimeBased(false, host.Node);
        Assert.Equal(2, host.Driver.Memory[(201, 7)]);
    }

    [Fact]
    public void SceneController_GivesNoScenesWhenTheCountIsOverTheMaximum()
    {
        var host = StartText("dimmer", ScriptTypes.DynadimmerOutput, "ShowTimeBased Never\nversion 1\nmem 201 4 0 0 0 0 6\nmem 204 4 0\n"
            + "mem 201 9 15 0 50 0 0 16 0 50 0 0 17 0 50 0 0 18 0 50 0 0 19 0 50 0 0 20 0 50 0 0\n");
        host.Run("read");
        Assert.Contains(host.Driver.Log, entry => entry.StartsWith("read 201@9 x30 -> 15 0 50"));
        Assert.Equal(6, host.TempModel.NumberOfScenes);
        Assert.Empty(host.TempModel.Schedule.Parameters);
    }

    [Fact]
    public void SetMidnightLine_OutOfRangeThrowsAndSendsNothing()
    {
        var host = StartText("dimmer", ScriptTypes.Dynadimmer, "");
        var script = (DynadimmerScriptBase)host.Script;
        Assert.Throws<ArgumentException>(() => script.SetMidnightLine(121, host.Node));
        Assert.Throws<ArgumentException>(() => script.SetMidnightLine(-121, host.Node));
        Assert.Empty(host.Driver.Log);
        script.SetMidnightLine(120, host.Node);
        Assert.Equal(new[] { "entry 512/91: 0 120" }, host.Driver.Log);
    }

    [Fact]
    public void DimmerLoad_RefusesAFileMissingAnItemWithTooManyScenesOrAgainstTheFixedModeAndKeepsTheModel()
    {
        var host = StartText("dimmer", ScriptTypes.DynadimmerOutput, "version 2\nShowTimeBased Never\nDynadimMaxNumberOfScenes 2\n");
        var file = (IFileDataHandler)host.Handler;
        var errors = new List<string>();
        host.Handler.ErrorMessage += (sender, message) => errors.Add(message);
        string before = Scenes(host.Model);

        FeatureData missing = file.GetFeatureData(true);
        missing.ItemData.Remove(FeatureSet.Dynadim.MidnightLine);
        FeatureData tooMany = file.GetFeatureData(true);
        tooMany.ItemData[FeatureSet.Dynadim.Scenes].FeatureData.Rows.Add(20, 0, 0, 50);
        FeatureData timeBased = file.GetFeatureData(true);
        timeBased.ItemData[FeatureSet.Dynadim.TimeBased].FeatureData.Rows[0][0] = true;

        foreach (FeatureData data in new[] { missing, tooMany, timeBased })
            Assert.Null(file.SetFeatureData(data, true, true));
        Assert.Equal(3, errors.Count);
        Assert.Equal(before, Scenes(host.Model));
        Assert.NotNull(file.SetFeatureData(file.GetFeatureData(true), true, true));
    }
}
