/*
 * Drives the two dimmer plug-ins end to end through a Host started from driver description text,
 * runs command words such as "read", "write", "scenes", "save" and "load" through Host.Run, and
 * checks the view models, driver memory and driver log that result. Reads and loads fill TempModel
 * or Model while edits go to Model, so most checks compare the two or render a schedule with
 * Scenes. Tests share no state; the temp files they create are deleted at the end. Scenes and
 * Memory are internal static so RuleTests can use them too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommLayer;
using DeviceLayerInterface;
using FeatureDynadimmer;
using FeatureGenerics.DataHandler;
using Utility;
using Xunit;

/// <summary>One test a job of ../shared/jobs.md, through the plug-in as the example host joins it.</summary>
public class JobTests
{
    /// <summary>
    /// Reads the driver description from the drivers folder under the working directory, then
    /// starts the host exactly as StartText does.
    /// </summary>
    internal static Host Start(string kind, string scriptId, string driverFile)
    {
        return StartText(kind, scriptId, File.ReadAllText(Path.Combine("drivers", driverFile)));
    }

    internal static Host StartText(string kind, string scriptId, string driverText)
    {
        // TextWriter.Null discards whatever the host writes to it, so assertions rest only on the
        // models, the memory and the log.
        return new Host(kind, scriptId, driverText, TextWriter.Null);
    }

    /// <summary>
    /// Renders the schedule in list order as comma-joined "date time=level/fade" items, e.g.
    /// "2015-01-01 15:00=100/0". Assertions compare these strings, so scene order and the day (1 or
    /// 2) both count.
    /// </summary>
    internal static string Scenes(DynadimmerViewModelData model)
    {
        return string.Join(",", model.Schedule.Parameters.Select(s => $"{s.Time.Value:yyyy-MM-dd HH:mm}={s.DimLevel.Value}/{s.FadeTime.Value}"));
    }

    internal static byte[] Memory(LuminaireDriver driver, ushort bank, int address, int length)
    {
        // Collects length consecutive bytes of one bank starting at address, keyed by (bank,
        // address) in the driver's memory.
        return Enumerable.Range(address, length).Select(a => driver.Memory[(bank, (byte)a)]).ToArray();
    }

    /// <summary>
    /// Each plug-in hands out scripts only for its own ids and gives null for the other plug-in's
    /// id. The output script claims bank 201 and the LED script banks 206 to 208, the banks later
    /// tests inspect through Memory.
    /// </summary>
    [Fact]
    public void J1_PluginsGiveTheirScriptsAndTheirBanks()
    {
        var dimmer = new FeatureDynadimmer.FeatureDynadimmer();
        var led = new FeatureDynadimmerLed();
        var driver = new LuminaireDriver();

        Assert.Equal(FeatureSet.Dynadim.FeatureId, dimmer.FeatureId);
        Assert.Equal(FeatureSet.DynadimLed.FeatureId, led.FeatureId);
        Assert.IsType<DynadimmerFeature>(dimmer.GetScript(ScriptTypes.Dynadimmer, driver));
        Assert.IsType<OverrideController>(dimmer.GetScript(ScriptTypes.DynadimmerIOTestLink, driver));
        Assert.IsType<DynadimSceneController>(dimmer.GetScript(ScriptTypes.DynadimmerOutput, driver));
        Assert.IsType<DynadimmerController>(led.GetScript(ScriptTypes.DynadimmerLed, driver));
        Assert.Null(dimmer.GetScript(ScriptTypes.DynadimmerLed, driver));
        Assert.Null(led.GetScript(ScriptTypes.Dynadimmer, driver));
        Assert.Equal(new ushort[] { 201 }, dimmer.GetScript(ScriptTypes.DynadimmerOutput, driver).UsedMemoryBanks());
        Assert.Equal(new ushort[] { 206, 207, 208 }, led.GetScript(ScriptTypes.DynadimmerLed, driver).UsedMemoryBanks());
    }

    [Fact]
    public void J2_DimmerModelTakesTheDevicePropertiesAndAValidDefaultSchedule()
    {
        // Inline text takes the place of a driver file, and its lines set the device properties
        // the model takes over, such as a maximum of 8 scenes and a minimum dim level of 12.
        var model = StartText("dimmer", ScriptTypes.DynadimmerOutput, "version 2\nShowTimeBased Never\nDynadimMaxNumberOfScenes 8\nMinimumDimLevel 12\nClipToMinDimLevel true\n").Model;

        Assert.Equal(DynadimTimeBased.Never, model.TimeBasedType);
        Assert.True(model.HasOverride);
        Assert.Equal(8, model.MaxNumberOfScenes);
        Assert.Equal(12, model.MinDimLevel.Value);
        // With a minimum of 12, the default dimmer schedule starts at 00:00 at level 12 and rises
        // to 85 at 06:00, both with fade 87, and it validates as it stands.
        Assert.Equal("2015-01-02 00:00=12/87,2015-01-02 06:00=85/87", Scenes(model));
        model.Validate();
        Assert.True(model.IsValid);
        // Override is offered for version 2 unless ShowOverride false turns it off; version 1 text
        // gives no override.
        Assert.False(StartText("dimmer", ScriptTypes.DynadimmerOutput, "version 1\n").Model.HasOverride);
        Assert.False(StartText("dimmer", ScriptTypes.DynadimmerOutput, "version 2\nShowOverride false\n").Model.HasOverride);
    }

    [Fact]
    public void J3_LedModelHasNoFadeNoEnabledFlagAndAValidDefaultSchedule()
    {
        var model = StartText("led", ScriptTypes.DynadimmerLed, "ShowTimeBased Hardware\nShowOverride true\nMinimumDimLevel 7\n").Model;

        Assert.False(model.HasFadeTime);
        Assert.False(model.HasEnabled);
        Assert.True(model.HasOverride);
        Assert.Equal(7, model.MinDimLevel.Value);
        Assert.Equal((-83, 84), (model.MidnightOffset.Min, model.MidnightOffset.Max));
        // The default LED schedule has five scenes from 15:00 through 05:30 of the next day, and
        // every fade is 0, matching HasFadeTime false.
        Assert.Equal("2015-01-01 15:00=85/0,2015-01-01 22:00=88/0,2015-01-02 01:00=44/0,2015-01-02 03:43=67/0,2015-01-02 05:30=89/0", Scenes(model));
        model.Validate();
        Assert.True(model.IsValid);
    }

    [Fact]
    public void J4_EditingTheSchedule()
    {
        var host = StartText("dimmer", ScriptTypes.DynadimmerOutput, "ShowTimeBased Countrywide\n");
        var model = host.Model;

        model.NewSchedule();
        model.AddScene();
        Assert.Equal("2015-01-01 15:00=100/0,2015-01-01 16:00=10/0", Scenes(model));
        // Clearing the list and adding one scene shows what AddScene makes on an empty schedule: a
        // scene at 15:00 with level 100.
        model.Schedule.Parameters.Clear();
        model.AddScene();
        Assert.Equal("2015-01-01 15:00=100/0", Scenes(model));

        // With time-based off, 03:00 follows 15:00 and lands on the next day. Switching time-based
        // on moves it to day 1 and sorts it ahead of 15:00.
        host.Run("scenes", "15:00=100,03:00=20", "time-based", "off");
        Assert.Equal("2015-01-01 15:00=100/0,2015-01-02 03:00=20/0", Scenes(model));
        host.Run("time-based", "on");
        Assert.Equal("2015-01-01 03:00=20/0,2015-01-01 15:00=100/0", Scenes(model));

        Assert.Equal(FeatureCatalog.BuildCatalog().Count, model.GetCountryList().Count);
        // A scene serializes to three child items named time, level and fade, in that order. After
        // the reorder the first scene is 03:00=20, so its level and fade values are "20" and "0".
        var serialized = model.Schedule.Parameters[0].Serialize().ItemValues;
        Assert.Equal(new[] { DynadimParameters.ScheduleTime, DynadimParameters.ScheduleLevel, DynadimParameters.ScheduleFade }, serialized.Select(v => v.Name));
        Assert.Equal(new[] { "20", "0" }, serialized.Skip(1).Select(v => v.Value));
    }

    [Fact]
    public void J5_ValidateFlagsTheScheduleAndCorrectLeavesItValid()
    {
        var host = StartText("led", ScriptTypes.DynadimmerLed, "ShowTimeBased Hardware\n");

        // Six scenes are more than the LED device takes, so validate sets
        // Error_TooManyScenesPerDevice on the schedule. correct then drops the last scene
        // (+05:00), moves 12:00 up to 15:00, lowers level 150 to 100 and sorts, and the result
        // validates.
        host.Run("scenes", "16:00=100,15:30=50,12:00=150,+01:00=10,+03:00=10,+05:00=10", "validate");
        Assert.False(host.Model.IsValid);
        Assert.Equal(DynadimStrings.Error_TooManyScenesPerDevice, host.Model.Schedule.StatusMessage);

        host.Run("correct", "validate");
        Assert.True(host.Model.IsValid);
        Assert.Equal("2015-01-01 15:00=100/0,2015-01-01 15:30=50/0,2015-01-01 16:00=100/0,2015-01-02 01:00=10/0,2015-01-02 03:00=10/0", Scenes(host.Model));
    }

    [Fact]
    public void J6_ReadingADimmerWithEachScript()
    {
        // Each dimmer script reads its own driver file into TempModel. The plain dimmer read also
        // logs a one-byte read of bank 201 address 15 that returned 0.
        var dimmer = Start("dimmer", ScriptTypes.Dynadimmer, "dimmer.drv");
        dimmer.Run("read");
        Assert.Equal((true, 20, 30, 3), (dimmer.TempModel.FeatureEnabled, dimmer.TempModel.MinDimLevel.Value, dimmer.TempModel.MidnightOffset.Value, dimmer.TempModel.NumberOfScenes));
        Assert.Equal("2015-01-01 18:00=100/5,2015-01-01 23:00=50/10,2015-01-02 05:00=100/5", Scenes(dimmer.TempModel));
        Assert.Contains("read 201@15 x1 -> 0", dimmer.Driver.Log);

        var overrideLink = Start("dimmer", ScriptTypes.DynadimmerIOTestLink, "override.drv");
        overrideLink.Run("read");
        Assert.Equal((false, 10, -30, true), (overrideLink.TempModel.FeatureEnabled, overrideLink.TempModel.MinDimLevel.Value, overrideLink.TempModel.MidnightOffset.Value, overrideLink.TempModel.OverrideEnabled.Value));
        Assert.Equal("2015-01-01 18:30=100/20,2015-01-01 23:00=30/20", Scenes(overrideLink.TempModel));

        var output = Start("dimmer", ScriptTypes.DynadimmerOutput, "scene.drv");
        output.Run("read");
        Assert.Equal((true, 15, 45, false, 3), (output.TempModel.FeatureEnabled, output.TempModel.MinDimLevel.Value, output.TempModel.MidnightOffset.Value, output.TempModel.OverrideEnabled.Value, output.TempModel.NumberOfScenes));
        Assert.Equal("2015-01-01 17:00=100/5,2015-01-01 22:30=60/10,2015-01-02 04:00=40/10", Scenes(output.TempModel));
        // After a read, Model's schedule has as many scenes as the one read into TempModel.
        Assert.Equal(output.TempModel.Schedule.Parameters.Count, output.Model.Schedule.Parameters.Count);
        // Setting byte 8 of bank 201 to 2 and reading again gives two scenes, so the output script
        // takes its scene count from that byte.
        output.Driver.Memory[(201, 8)] = 2;
        output.Run("read");
        Assert.Equal(2, output.TempModel.NumberOfScenes);
    }

    [Fact]
    public void J7_WritingADimmerWithEachScript()
    {
        // Only the log entries added by write are compared. The dimmer script sends five scene
        // entries: the three read scenes, then two of "0 0 0 0 254 254", whose last byte runs 0 to
        // 4.
        var dimmer = Start("dimmer", ScriptTypes.Dynadimmer, "dimmer.drv");
        dimmer.Run("read");
        int read = dimmer.Driver.Log.Count;
        dimmer.Run("write");
        Assert.Equal(new[]
        {
            "entry 512/1: 1 3", "entry 512/91: 0 30", "entry 512/94: 0",
            "entry 512/90: 0 5 39 16 0 5 0", "entry 512/90: 0 5 39 16 0 18 1", "entry 512/90: 0 10 19 136 0 23 2",
            "entry 512/90: 0 0 0 0 254 254 3", "entry 512/90: 0 0 0 0 254 254 4", "entry 512/92: 0",
        }, dimmer.Driver.Log.Skip(read));

        var overrideLink = Start("dimmer", ScriptTypes.DynadimmerIOTestLink, "override.drv");
        overrideLink.Run("override", "off", "write");
        Assert.Equal("entry 512/95: 1", overrideLink.Driver.Log.Last());

        var output = Start("dimmer", ScriptTypes.DynadimmerOutput, "scene.drv");
        output.Run("read", "midnight", "-30", "override", "on", "write");
        // These are 25 bytes of bank 201 from address 4 after midnight -30 and override on. The
        // pair 255, 226 is -30 read as a big-endian 16-bit two's-complement value.
        Assert.Equal(new byte[] { 1, 255, 226, 0, 3, 4, 0, 40, 0, 10, 17, 0, 100, 0, 5, 22, 30, 60, 0, 10, 254, 254, 0, 0, 0 }, Memory(output.Driver, 201, 4, 25));

        // Level 101 is out of range, so WriteConfiguration throws, and neither the scene count at
        // 201@8 nor the scene table from 201@9 is written.
        output.Run("scenes", "18:00=101");
        read = output.Driver.Log.Count;
        Assert.Throws<ArgumentException>(() => output.Handler.WriteConfiguration());
        Assert.DoesNotContain(output.Driver.Log.Skip(read), entry => entry.StartsWith("write 201@8") || entry.StartsWith("write 201@9"));
    }

    [Fact]
    public void J8_ReadingAnLedDriver()
    {
        // The shipped led.drv holds 0 at bank 208 address 3. Replacing it with 1 makes the read
        // report TimeBased true, and the log shows that one-byte read returning 1.
        var led = StartText("led", ScriptTypes.DynadimmerLed, File.ReadAllText(Path.Combine("drivers", "led.drv")).Replace("mem 208 3 0 1", "mem 208 3 1 1"));
        led.Run("read");

        Assert.Equal((10, 60, true, false), (led.TempModel.MinDimLevel.Value, led.TempModel.MidnightOffset.Value, led.TempModel.TimeBased.Value, led.TempModel.OverrideEnabled.Value));
        // With time-based on, the read scenes all fall on day 1 and are sorted from 01:00.
        Assert.Equal("2015-01-01 01:00=50/0,2015-01-01 05:30=100/0,2015-01-01 15:00=100/0,2015-01-01 22:00=80/0", Scenes(led.TempModel));
        Assert.Contains("read 208@3 x1 -> 1", led.Driver.Log);
    }

    [Fact]
    public void J9_WritingAnLedDriverAndReadingItBack()
    {
        var led = Start("led", ScriptTypes.DynadimmerLed, "led.drv");
        // Midnight -30 shows up as 255, 226 in bank 207 from address 3, and override on leaves
        // bank 208 bytes 3 and 4 at 0. Bank 206 from address 3 holds five four-byte groups, the
        // last of which appears three times.
        led.Run("scenes", "15:00=100,20:00=70,+02:00=30", "midnight", "-30", "override", "on", "write");

        Assert.Equal(new byte[] { 2, 0, 76, 0, 15, 0, 254, 0, 20, 0, 178, 0, 20, 0, 178, 0, 20, 0, 178, 0 }, Memory(led.Driver, 206, 3, 20));
        Assert.Equal(new byte[] { 255, 226 }, Memory(led.Driver, 207, 3, 2));
        Assert.Equal(new byte[] { 0, 0 }, Memory(led.Driver, 208, 3, 2));
        // The scene bank write sits between unlock 206 and lock 206, with five writes in between,
        // four bytes apart, from address 3 to address 19.
        var scenesWrite = led.Driver.Log.SkipWhile(entry => entry != "unlock 206").Take(7).ToList();
        Assert.Equal(("unlock 206", "write 206@3: 2 0 76 0", "write 206@19: 20 0 178 0", "lock 206"), (scenesWrite[0], scenesWrite[1], scenesWrite[5], scenesWrite[6]));

        // verify reads the device back into TempModel, and both the device comparison and the
        // scene strings match what was written.
        led.Run("verify");
        Assert.True(led.Model.EqualsViewModelFromDevice(led.TempModel, true, true));
        Assert.Equal(Scenes(led.Model), Scenes(led.TempModel));
    }

    [Fact]
    public void J10_SavingAndLoadingADimmerFile()
    {
        // The file saved right after the read restores the scenes, override on and midnight -30,
        // after new-schedule, override off and midnight 0 had changed Model.
        string path = Path.GetTempFileName();
        var host = Start("dimmer", ScriptTypes.DynadimmerIOTestLink, "override.drv");
        host.Run("read", "save", path, "new-schedule", "override", "off", "midnight", "0", "load", path);
        Assert.Equal(Scenes(host.TempModel), Scenes(host.Model));
        Assert.Equal((true, -30), (host.Model.OverrideEnabled.Value, host.Model.MidnightOffset.Value));

        // The second file comes from a plain dimmer read. Loading it into the IO test link host
        // turns override off and takes that file's scenes.
        Start("dimmer", ScriptTypes.Dynadimmer, "dimmer.drv").Run("read", "save", path);
        host.Run("override", "on", "load", path);
        Assert.False(host.Model.OverrideEnabled.Value);
        Assert.Equal("2015-01-01 18:00=100/5,2015-01-01 23:00=50/10,2015-01-02 05:00=100/5", Scenes(host.Model));
        var file = (IFileDataHandler)host.Handler;
        // GetFeatureData followed by SetFeatureData rebuilds a model that ExtendedEquals the
        // current one, a full round trip without a file.
        Assert.True(host.Model.ExtendedEquals(file.SetFeatureData(file.GetFeatureData(true), true, true)));
        File.Delete(path);
    }

    [Fact]
    public void J11_SavingAndLoadingAnLedFile()
    {
        string path = Path.GetTempFileName();
        var host = Start("led", ScriptTypes.DynadimmerLed, "led.drv");
        host.Run("read", "save", path, "new-schedule", "load", path, "validate");
        Assert.Equal(Scenes(host.TempModel), Scenes(host.Model));
        Assert.True(host.Model.IsValid);
        File.Delete(path);

        var file = (IFileDataHandler)host.Handler;
        FeatureData data = file.GetFeatureData(true);
        // An emptied TimeBased table still loads the same scenes. A missing Override item makes
        // SetFeatureData return null and raise exactly one ErrorMessage.
        data.ItemData[FeatureSet.DynadimLed.TimeBased].FeatureData.Rows.Clear();
        Assert.Equal(Scenes(host.Model), Scenes((DynadimmerViewModelData)file.SetFeatureData(data, true, true)));
        data.ItemData.Remove(FeatureSet.DynadimLed.Override);
        var errors = new List<string>();
        host.Handler.ErrorMessage += (sender, message) => errors.Add(message);
        Assert.Null(file.SetFeatureData(data, true, true));
        Assert.Single(errors);
    }

    [Fact]
    public void J12_DemoLevelGoesOnlyToTheNodeTypeEachHandlerServes()
    {
        // Each handler sends the demo level only to the node type it serves and sends nothing to
        // the other. Level 50 goes out as 229, which equals Dali.LightLevelToArcPower(50): 1 +
        // 253/3 × (1.699 + 1) ≈ 228.6, rounded to 229.
        foreach (var (kind, script, node, sent) in new[]
        {
            ("dimmer", ScriptTypes.DynadimmerOutput, "SingleSpherical", true), ("dimmer", ScriptTypes.DynadimmerOutput, "NIGHTLIGHT", false),
            ("led", ScriptTypes.DynadimmerLed, "NIGHTLIGHT", true), ("led", ScriptTypes.DynadimmerLed, "SingleSpherical", false),
        })
        {
            var host = StartText(kind, script, $"node {node}\n");
            host.Run("demo", "50");
            Assert.Equal(sent ? new[] { "command -1: 229" } : new string[0], host.Driver.Log);
        }
    }

    [Fact]
    public void J13_ComparingAndCopyingModels()
    {
        var host = Start("led", ScriptTypes.DynadimmerLed, "led.drv");
        host.Run("read");
        Assert.True(host.Model.EqualsViewModelFromDevice(host.TempModel, true, true));
        // The clone does not share scenes with Model: changing its second scene level leaves
        // Model's at 80 and makes the device comparison fail.
        var clone = (DynadimmerViewModelData)host.Model.Clone();
        clone.Schedule.Parameters[1].DimLevel.Value = 20;
        Assert.False(host.Model.EqualsViewModelFromDevice(clone, true, true));
        Assert.Equal(80, host.Model.Schedule.Parameters[1].DimLevel.Value);

        var copy = (DynadimmerViewModel)host.Plugin.GetViewModel(1, "", "");
        int notices = 0;
        copy.ViewModelChanged += (sender, e) => notices++;
        // Copy into a fresh view model raises ViewModelChanged at least once. It carries over the
        // scenes, the time-based type, override presence and the midnight offset.
        copy.Copy(host.Model);
        Assert.True(notices > 0);
        Assert.Equal(Scenes(host.Model), Scenes(copy));
        Assert.Equal((DynadimTimeBased.Hardware, true, 60), (copy.TimeBasedType, copy.HasOverride, copy.MidnightOffset.Value));
        Assert.True(copy.ExtendedEquals(host.Model));
        // ExtendedEquals also weighs HasOverride, so flipping it alone breaks equality.
        copy.HasOverride = false;
        Assert.False(copy.ExtendedEquals(host.Model));
    }
}
