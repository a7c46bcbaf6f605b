// The host's part: starts the driver against the cloud at the address given, prints each device
// when it is first seen and when it changes, and each alert, keeps each thermostat's modes on a
// stand-in panel, and carries the commands read from standard input to the devices.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using Crestron.SimplSharpPro.DeviceSupport;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;

class Owner : ICPLLCOwner
{
    /// <summary>
    /// A panel object of its own for each owner, so every thermostat's list sets and reads buttons
    /// apart from the others.
    /// </summary>
    public BasicTriList panel { get; } = new BasicTriList();
    public CPLLCSettings settings { get; } = new CPLLCSettings();
}

static class Program
{
    /// <summary>
    /// Thermostat ID to its panel list. It is filled by shown, which the driver calls from its
    /// polls and queued writes, and read by describe from the input loop, so the two can run on
    /// different threads.
    /// </summary>
    static readonly ConcurrentDictionary<string, CPLLCSDKDeviceListInterlock> lists = new ConcurrentDictionary<string, CPLLCSDKDeviceListInterlock>();

    static void Main(string[] args)
    {
        string version = SOLNOTECHomeVersion.version();
        // An empty version string prints as "unknown".
        Console.WriteLine("OS version: " + (version.Length > 0 ? version : "unknown"));
        var driver = new SOLNOTECRheemEcoNet(args[0]);
        // The handlers are set before Start because Start polls at once, and devices found by that
        // first poll are reported through them.
        driver.onNewDevice = device => shown("New", device);
        driver.onDeviceChanged = device => shown("Changed", device);
        driver.onAlert = (heater, alert) => Console.WriteLine("Alert " + heater.ID + ": " + alert);
        driver.onException = (where, e) => Console.WriteLine("Error in " + where + ": " + e.Message);
        driver.Start();

        string line;
        // Reading stops at end of input or at a line that is "quit" once trimmed.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            // At most three words: command, device ID and the rest. For example, "set h1 temp 120"
            // gives ["set", "h1", "temp 120"].
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "list")
            {
                // Cast<object> lets the two differently typed sequences be joined. Thermostats
                // print first, then water heaters.
                foreach (object device in driver.thermostats.Values.Cast<object>().Concat(driver.waterHeaters.Values))
                    Console.WriteLine(describe(device));
                continue;
            }
            // A command with no ID looks up the empty string.
            string id = words.Length > 1 ? words[1] : string.Empty;
            // Thermostats are searched first, so an ID held by both kinds resolves to the
            // thermostat.
            object found = driver.thermostats.TryGetValue(id, out RheemThermostat thermostat) ? thermostat
                : driver.waterHeaters.TryGetValue(id, out RheemWaterHeater heater) ? heater : null;
            if (found == null)
                Console.WriteLine("Unknown device: " + id);
            else if (!run(found, words[0], words.Length > 2 ? words[2] : string.Empty))
                Console.WriteLine("Unknown command: " + line);
        }
        driver.Dispose();
    }

    /// <summary>
    /// Returns false when the word does not fit the device kind or the argument is unusable. For
    /// example, "heat t1 warm" fails its number guard, falls through both switches and is reported
    /// as an unknown command.
    /// </summary>
    static bool run(object device, string word, string arg)
    {
        // Parsed once with the invariant culture, so "21.5" reads the same in any locale. Only
        // heat, cool and auto use it.
        bool isNumber = double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double number);
        if (device is RheemThermostat t)
            switch (word)
            {
                case "mode": t.sendModeCommand(arg); return true;
                case "fan": t.sendFanCommand(arg); return true;
                case "heat" when isNumber: t.setHeatTemp(number); return true;
                case "cool" when isNumber: t.setCoolTemp(number); return true;
                case "auto" when isNumber: t.setAutoTemp(number); return true;
                case "sync": t.sync(); return true;
            }
        if (device is RheemWaterHeater h)
        {
            // Splits the argument into a setting id and a value, as in "temp 120" giving ["temp",
            // "120"].
            string[] setting = arg.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            switch (word)
            {
                // The whole argument is the choice, and it always goes to the cMode mode.
                case "mode": h.setMode(RheemWaterHeater.cMode, arg); return true;
                case "command": h.setCommand(arg); return true;
                // "on" and "off" are checked before the number case, so they become switch
                // settings. Any other value must parse as a number, or the command is unknown.
                case "set" when setting.Length == 2 && (setting[1] == "on" || setting[1] == "off"):
                    h.setSetting(setting[0], setting[1] == "on");
                    return true;
                case "set" when setting.Length == 2 && double.TryParse(setting[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double value):
                    h.setSettingValue(setting[0], value);
                    return true;
            }
        }
        return false;
    }

    static void shown(string what, object device)
    {
        if (device is RheemThermostat t)
        {
            // The list is created only the first time a thermostat is shown, labelled with its
            // mode names at that moment.
            CPLLCSDKDeviceListInterlock list = lists.GetOrAdd(t.ID, _ => new CPLLCSDKDeviceListInterlock(new Owner(),
                new SOLNOTECListButtonsDevice { Name = t.Name, buttons = t.modes.Keys.ToList() }, "Mode"));
            // Called on every new or changed report so the active button follows the thermostat's
            // current mode.
            list.setMode(t.currentMode);
        }
        Console.WriteLine(what + ": " + describe(device));
    }

    static string describe(object device)
    {
        // Panel reads back whatever label the list reports as active.
        if (device is RheemThermostat t)
            return string.Format("{0}|Heat: {1}|Cool: {2}|Auto: {3}|Deadband: {4}|Panel: {5}",
                t, t.heat, t.cool, t.auto, t.deadband, lists.TryGetValue(t.ID, out var list) ? list.Current : string.Empty);
        // Anything that is not a thermostat is cast to a water heater. The callers here pass only
        // these two kinds.
        var h = (RheemWaterHeater)device;
        return string.Format("{0}|Settings: {1}|Modes: {2}|Commands: {3}|Details: {4}",
            h, string.Join(", ", h.settings), string.Join(", ", h.modes), string.Join(", ", h.commands), string.Join(", ", h.details));
    }
}
