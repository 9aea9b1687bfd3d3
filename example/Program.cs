// The start: dotnet run --project example -- <dimmer|led> <script id> <driver file> <verb>...
// It loads the driver file into the driver stand-in, runs the verbs through the plug-in as the
// host program would, and writes the driver file back with the driver's memory as it now stands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: <dimmer|led> <script id> <driver file> <verb>...");
    return 2;
}

var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
culture.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
culture.DateTimeFormat.LongTimePattern = "HH:mm";
CultureInfo.CurrentCulture = culture;

Host host;
try
{
    host = new Host(args[0], args[1], File.ReadAllText(args[2]), Console.Out);
}
catch (Exception exception) when (exception is ArgumentException || exception is IOException || exception is FormatException)
{
    Console.Error.WriteLine(exception.Message);
    return 2;
}
if (host.Script == null)
{
    Console.Error.WriteLine($"unknown script id '{args[1]}' for the {args[0]} plug-in");
    return 2;
}

host.Run(args.Skip(3).ToArray());
File.WriteAllText(args[2], host.DriverText());
return 0;
