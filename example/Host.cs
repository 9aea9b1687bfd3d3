/*
 * Builds an in-memory driver, a network node and device properties from a line-based driver file,
 * creates the chosen plug-in's view model, data handler and script around them, and then runs
 * command-line verbs against that single model. The constructor has to run first: it parses the
 * driver text before NewModel reads Properties, Node and _version, and it connects the handler to
 * the script and the node. Run sends each verb to RunVerb and then prints any new driver log
 * entries and the model. DriverText writes the driver's current memory, its unserved queued
 * replies and its command replies back in the same file format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CommLayer;
using DeviceLayerInterface.FeatureProperties;
using FeatureDynadimmer;
using FeatureGenerics.DataHandler;
using FeatureGenerics.Interfaces;
using FeatureGenerics.Scripts;
using FeatureGenerics.ViewModel;
using NetworkLayout;

/// <summary>
/// The example host: it does the host program's part and no more. It creates the plug-in, its
/// view model, data handler and script, joins them to the driver stand-in loaded from a driver
/// file, and runs the verbs it is given on that one model, printing the model after each.
/// </summary>
public class Host
{
    /// <summary>
    /// These verbs take the next command-line word as their argument. Run takes it only when a word
    /// is left; otherwise the verb gets null.
    /// </summary>
    private static readonly string[] VerbsWithArgument = { "save", "load", "scenes", "time-based", "midnight", "override", "enabled", "demo" };

    private readonly TextWriter _out;
    private readonly int _version;
    /// <summary>
    /// Holds the driver-file lines other than mem, queue and cmd, kept verbatim and in order so
    /// DriverText can write them back. The three numeric kinds are rebuilt from the driver's state
    /// instead.
    /// </summary>
    private readonly List<string> _driverLines = new List<string>();

    public Host(string kind, string scriptId, string driverText, TextWriter output)
    {
        _out = output;
        Driver = new LuminaireDriver();
        Node = new NetworkNode();
        Properties = new DynadimmerProperties();
        _version = 1;
        // Lines are trimmed and blank ones dropped; each remaining line is handled according to
        // its first word.
        foreach (string line in driverText.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Only mem, queue and cmd lines are all numbers after the keyword. Their words go
            // through int.Parse, so a non-numeric word throws FormatException, which Program
            // reports.
            int[] numbers = words[0] == "mem" || words[0] == "queue" || words[0] == "cmd" ? words.Skip(1).Select(int.Parse).ToArray() : null;
            // A mem line gives a bank, a start address and then bytes for consecutive addresses:
            // mem 206 3 10 20 sets (206,3) to 10 and (206,4) to 20. Any other first word that is
            // not a keyword and does not start with # is taken as a DynadimmerProperties property
            // name followed by its value.
            if (words[0] == "mem")
                for (int i = 2; i < numbers.Length; i++)
                    Driver.Memory[((ushort)numbers[0], (byte)(numbers[1] + i - 2))] = (byte)numbers[i];
            else if (words[0] == "queue")
                QueueReply((ushort)numbers[0], (byte)numbers[1], numbers.Skip(2).Select(n => (byte)n).ToArray());
            else if (words[0] == "cmd")
                Driver.CommandReplies[numbers[0]] = (byte)numbers[1];
            else if (words[0] == "node")
                Node.Type = words[1];
            else if (words[0] == "version")
                _version = int.Parse(words[1]);
            else if (!line.StartsWith("#"))
                SetProperty(words[0], words[1]);
            // numbers is null exactly for node, version, # and property lines, which are the lines
            // kept for DriverText.
            if (numbers == null)
                _driverLines.Add(line);
        }

        // Any kind other than led or dimmer throws ArgumentException, which Program catches.
        Plugin = kind == "led" ? new FeatureDynadimmerLed() : kind == "dimmer" ? new FeatureDynadimmer.FeatureDynadimmer() : throw new ArgumentException($"unknown plug-in '{kind}': use dimmer or led");
        // This has to come after the driver-text loop, because NewModel builds the model from
        // Properties, Node and _version as parsed there.
        Model = NewModel();
        Handler = Plugin.GetDataHandler(Model, null);
        Handler.ErrorMessage += (sender, message) => _out.WriteLine($"error: {message}");
        // The script uses Driver as its communication manager. It can be null for an unknown
        // script id, which Program checks before running any verb.
        Script = Plugin.GetScript(scriptId, Driver);
        // Setting Script subscribes the handler to the script's FeatureDataReceived event, so
        // reads the script queues reach HandleFeatureDataReceived.
        Handler.Script = Script;
        // Reads and writes both go to the one node, whose Type comes from the driver file's node
        // line.
        Handler.ReadNode = Node;
        Handler.WriteNode = Node;
        Model.ViewModelChanged += (sender, e) => _out.WriteLine("view model changed");
    }

    public IFeaturePlugin Plugin { get; }
    public DynadimmerViewModel Model { get; }
    public FeatureDataHandlerBase Handler { get; }
    public FeatureScript Script { get; }
    public LuminaireDriver Driver { get; }
    public NetworkNode Node { get; }
    public DynadimmerProperties Properties { get; }
    /// <summary>
    /// This is meaningful after ReadIntoTempModel has put a new model from NewModel into
    /// Handler.TempModel.
    /// </summary>
    public DynadimmerViewModelData TempModel => (DynadimmerViewModelData)Handler.TempModel;

    /// <summary>Runs the verbs in order; a verb that throws is reported and the run goes on.</summary>
    public void Run(params string[] verbs)
    {
        for (int i = 0; i < verbs.Length; i++)
        {
            string verb = verbs[i];
            // ++i consumes the argument so the loop does not run it as the next verb. For example,
            // save out.xml read gives save the path and then runs read.
            string argument = VerbsWithArgument.Contains(verb) && i + 1 < verbs.Length ? verbs[++i] : null;
            // The log length before the verb, so that only the entries this verb caused are
            // printed below.
            int logged = Driver.Log.Count;
            // TrimEnd drops the trailing space left when there is no argument.
            _out.WriteLine($"> {verb} {argument}".TrimEnd());
            try
            {
                RunVerb(verb, argument);
            }
            catch (Exception exception)
            {
                // Only the exception's type name and message are printed. The model is still
                // printed and the next verb still runs.
                _out.WriteLine($"{verb} failed: {exception.GetType().Name}: {exception.Message}");
            }
            Driver.Log.Skip(logged).ToList().ForEach(entry => _out.WriteLine($"  driver: {entry}"));
            PrintModel();
        }
    }

    /// <summary>The driver file with the memory as it now stands and the replies not yet served.</summary>
    public string DriverText()
    {
        var lines = new List<string>(_driverLines);
        // Each run of consecutive cells becomes one mem line.
        var runs = new List<(ushort Bank, byte Start, List<byte> Bytes)>();
        foreach (var cell in Driver.Memory)
        {
            // Memory is a SortedDictionary keyed by (Bank, Address), so cells arrive in
            // bank-then-address order. A cell extends the last run when it is in the same bank at
            // the next address. For example, (206,3)=1, (206,4)=2 and (206,6)=5 give mem 206 3 1 2
            // and mem 206 6 5.
            if (runs.Count > 0 && runs[^1].Bank == cell.Key.Bank && runs[^1].Start + runs[^1].Bytes.Count == cell.Key.Address)
                runs[^1].Bytes.Add(cell.Value);
            else
                runs.Add((cell.Key.Bank, cell.Key.Address, new List<byte> { cell.Value }));
        }
        lines.AddRange(runs.Select(run => $"mem {run.Bank} {run.Start} {string.Join(" ", run.Bytes)}"));
        // Replies already dequeued by reads are gone, so only unserved ones are written, in queue
        // order.
        foreach (var queue in Driver.QueuedReplies)
            lines.AddRange(queue.Value.Select(reply => $"queue {queue.Key.Bank} {queue.Key.Address} {string.Join(" ", reply)}"));
        lines.AddRange(Driver.CommandReplies.Select(reply => $"cmd {reply.Key} {reply.Value}"));
        // The constructor reads these lines back regardless of their order, since mem and cmd
        // lines set values and queue lines append per key.
        return string.Join("\n", lines) + "\n";
    }

    private void RunVerb(string verb, string argument)
    {
        // The cast runs before the switch, so every verb, not only save and load, expects the
        // handler to implement IFileDataHandler.
        var file = (IFileDataHandler)Handler;
        switch (verb)
        {
            case "read":
                // Reads the driver into a new temporary model, then copies it into Model, so the
                // printed model shows what was read.
                ReadIntoTempModel();
                _out.WriteLine($"read: scene count {TempModel.NumberOfScenes}, recoverable error {Handler.RecoverableErrorDetectedDuringRead}");
                Model.Copy(Handler.TempModel);
                break;
            case "verify":
                // Reads into the temporary model but leaves Model unchanged, then compares the two
                // in both of the ways the model offers.
                ReadIntoTempModel();
                _out.WriteLine($"verify: equal {Model.EqualsViewModelFromDevice(Handler.TempModel, true, true)}, extended equal {Model.ExtendedEquals(Handler.TempModel)}");
                break;
            case "write":
                Handler.WriteEnabled();
                Handler.WriteConfiguration();
                break;
            case "save":
                Save(file.GetFeatureData(true), argument);
                break;
            case "load":
                // SetFeatureData gives null when it refuses the data; only an accepted model is
                // copied into Model.
                FeatureViewModel loaded = file.SetFeatureData(Load(argument), true, true);
                _out.WriteLine(loaded == null ? "load: refused" : "load: accepted");
                if (loaded != null)
                    Model.Copy(loaded);
                break;
            case "scenes":
                // The new scene list is built on a clone and then copied into Model.Schedule in
                // one step, so Model keeps the same schedule object.
                var schedule = (ContainerParameter<DynadimScene>)Model.Schedule.Clone();
                schedule.Parameters.Clear();
                // The argument is a comma-separated list in ParseScene's format, for example
                // 22:00=70,+01:30=50/5.
                schedule.Parameters.AddRange(argument.Split(',').Select(ParseScene));
                Model.Schedule.Copy(schedule);
                break;
            case "add-scene":
                Model.AddScene();
                break;
            case "new-schedule":
                Model.NewSchedule();
                break;
            case "time-based":
                Model.TimeBased.Value = OnOff(argument);
                Model.InitTimeBasedValue();
                break;
            case "midnight":
                Model.MidnightOffset.Value = int.Parse(argument);
                break;
            case "override":
                Model.OverrideEnabled.Value = OnOff(argument);
                break;
            case "enabled":
                Model.FeatureEnabled = OnOff(argument);
                break;
            case "validate":
                Model.Validate();
                break;
            case "correct":
                Model.CorrectModelDelegate(Model);
                break;
            case "countries":
                Dictionary<string, int> countries = Model.GetCountryList();
                _out.WriteLine($"countries: {countries.Count}: {string.Join(", ", countries.Select(c => $"{c.Key}={c.Value}"))}");
                break;
            case "demo":
                Model.DemoLightLevel = int.Parse(argument);
                break;
            case "banks":
                _out.WriteLine($"banks: {string.Join(", ", Script.UsedMemoryBanks())}");
                break;
            default:
                throw new ArgumentException($"unknown verb '{verb}'");
        }
    }

    private DynadimmerViewModel NewModel()
    {
        // Each call gives a new model for the configured version, initialised from the device
        // properties and the node.
        var model = (DynadimmerViewModel)Plugin.GetViewModel(_version, Plugin.FeatureId, string.Empty);
        Plugin.InitializeViewModel(Properties, model, Node);
        return model;
    }

    private void ReadIntoTempModel()
    {
        // A new model each time, so no values from an earlier read remain. The enabled flag is
        // read before the configuration.
        Handler.TempModel = NewModel();
        Handler.ReadEnabled();
        Handler.ReadConfiguration();
    }

    private void QueueReply(ushort bank, byte address, byte[] reply)
    {
        // Replies for one bank and address share a queue and are served in the order their queue
        // lines appeared.
        if (!Driver.QueuedReplies.ContainsKey((bank, address)))
            Driver.QueuedReplies[(bank, address)] = new Queue<byte[]>();
        Driver.QueuedReplies[(bank, address)].Enqueue(reply);
    }

    private void SetProperty(string name, string value)
    {
        // The line's first word must name a public property of DynadimmerProperties; otherwise
        // ArgumentException is thrown, which Program reports.
        var property = typeof(DynadimmerProperties).GetProperty(name) ?? throw new ArgumentException($"unknown driver file line '{name}'");
        // All five properties are nullable, so the value is converted to the underlying type.
        // Enums are parsed by name, as in ShowTimeBased Optional; everything else goes through
        // Convert.ChangeType, as in MinimumDimLevel 20.
        Type type = Nullable.GetUnderlyingType(property.PropertyType);
        property.SetValue(Properties, type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type));
    }

    private static bool OnOff(string value)
    {
        return value == "on" ? true : value == "off" ? false : throw new ArgumentException($"expected on or off, not '{value}'");
    }

    /// <summary>The host's scene editor: HH:MM=LEVEL[/FADE], a leading + for the next day.</summary>
    private static DynadimScene ParseScene(string text)
    {
        // Group 1 is the optional +, groups 2 and 3 are hours and minutes, group 4 is the level
        // and group 5 is the optional fade.
        Match match = Regex.Match(text, @"^(\+?)(\d+):(\d+)=(\d+)(?:/(\d+))?$");
        if (!match.Success)
            throw new ArgumentException($"scene '{text}' is not [+]HH:MM=LEVEL[/FADE]");
        var scene = new DynadimScene();
        // 1 January of DEFAULT_YEAR is the scene's own day and 2 January the next day. So
        // +01:30=60/5 gives 2 January at 01:30, level 60, fade 5.
        int day = match.Groups[1].Value == "+" ? 2 : 1;
        // An hour above 23 or a minute above 59 passes the regex but makes the DateTime
        // constructor throw, which Run reports.
        scene.Time.Value = new DateTime(DynadimmerViewModelData.DEFAULT_YEAR, 1, day, int.Parse(match.Groups[2].Value), int.Parse(match.Groups[3].Value), 0);
        scene.DimLevel.Value = int.Parse(match.Groups[4].Value);
        scene.FadeTime.Value = match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : 0;
        return scene;
    }

    /// <summary>The host's feature file: the item tables in one DataSet, written as XML.</summary>
    private static void Save(FeatureData data, string path)
    {
        // The DataSet is named after the feature id, and Load takes FeatureId back from that name.
        var set = new DataSet(data.FeatureId);
        // Stored as text; Load parses it back with int.Parse.
        set.ExtendedProperties["FeatureVersion"] = data.FeatureVersion.ToString();
        foreach (FeatureItemData item in data.ItemData.Values)
        {
            // Each table is renamed to its item name so that Load can rebuild the ItemData keys
            // from the table names.
            item.FeatureData.TableName = item.ItemName;
            set.Tables.Add(item.FeatureData);
        }
        // Writing the schema with the data lets Load's ReadSchema restore the tables' columns and
        // column types.
        set.WriteXml(path, XmlWriteMode.WriteSchema);
    }

    private static FeatureData Load(string path)
    {
        var set = new DataSet();
        set.ReadXml(path, XmlReadMode.ReadSchema);
        // The feature id extension is not saved, so it comes back as null.
        var data = new FeatureData(set.DataSetName, null, int.Parse((string)set.ExtendedProperties["FeatureVersion"]));
        foreach (DataTable table in set.Tables)
            data.ItemData.Add(table.TableName, new FeatureItemData { ItemName = table.TableName, FeatureData = table });
        return data;
    }

    private void PrintModel()
    {
        // This runs after every verb, failed or not. It prints the user-set values, then what the
        // device properties allow, then the schedule and each scene.
        _out.WriteLine($"  enabled {Model.FeatureEnabled}, min level {Model.MinDimLevel.Value} %, midnight {Model.MidnightOffset.Value} min, time-based {Model.TimeBased.Value}, override {Model.OverrideEnabled.Value}, valid {Model.IsValid}");
        _out.WriteLine($"  device: time-based type {Model.TimeBasedType}, max scenes {Model.MaxNumberOfScenes}, override shown {Model.HasOverride}, fade time {Model.HasFadeTime}, enabled flag {Model.HasEnabled}, clip to min level {Model.ClipToMinDimLevel}, midnight [{Model.MidnightOffset.Min}, {Model.MidnightOffset.Max}]");
        _out.WriteLine($"  schedule {Model.Schedule.Status} {Model.Schedule.StatusMessage}".TrimEnd());
        foreach (DynadimScene scene in Model.Schedule.Parameters)
        {
            string values = string.Join(", ", scene.Serialize().ItemValues.Select(v => $"{v.Name} {v.Value}"));
            // Only the non-empty status messages of the scene's time, level and fade are listed
            // after Ok or Error.
            string problems = string.Join(" ", new Parameter[] { scene.Time, scene.DimLevel, scene.FadeTime }.Select(p => p.StatusMessage).Where(m => m.Length > 0));
            _out.WriteLine($"    {values}: {(scene.IsValid ? "Ok" : "Error")} {problems}".TrimEnd());
        }
    }
}
