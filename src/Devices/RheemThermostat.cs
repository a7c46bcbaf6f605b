/*
 * Wraps one thermostat's device JSON and turns it into the HVAC state of the base class, and turns
 * mode, fan and setpoint requests into JSON commands for the driver. The constructor deep-clones
 * the incoming JSON, then builds the mode and fan lookup tables from that snapshot, then derives
 * state from it. Later pushes come in through Update, which merges a partial object, or Replace,
 * which swaps the whole object. Both run under one lock and report whether the visible state
 * changed. Outgoing commands change no local state, so new values show only after the driver's
 * next poll or push.
 */
namespace SOLNOTEC.Devices
{
    using SOLNOTEC.BaseClass;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class RheemThermostat : CPLLCHVACDevice
    {
        /// <summary>
        /// Display name for the emergency heat mode, returned by ParseMode.
        /// </summary>
        public const string cEmergency = "Emergency Heat";
        private readonly SOLNOTECRheemEcoNet driver;
        /// <summary>
        /// Raw mode strings as the device lists them, in order; a list index is the number the
        /// device reports and accepts for a mode.
        /// </summary>
        private List<string> _rawModes = new List<string>();
        private List<string> _rawFanModes = new List<string>();
        private readonly object _jsonLock = new object();
        /// <summary>
        /// Private deep copy of the device JSON; Update, Replace and UpdateState read and change it
        /// only while holding _jsonLock.
        /// </summary>
        private JObject _deviceJson;
        public string deviceName { get; private set; } = string.Empty;
        /// <summary>
        /// Minimum gap kept between heat and cool setpoints in AUTO; 2 until the device reports a
        /// hysteresis band.
        /// </summary>
        public double deadband { get; private set; } = 2;
        public string runningStatus { get; private set; } = string.Empty;

        internal RheemThermostat(SOLNOTECRheemEcoNet dvr, JObject device)
        {
            this.driver = dvr;
            // Deep clone, so later merges never change the caller's object.
            this._deviceJson = (JObject)device.DeepClone();
            UpdateName(SOLNOTECRheemEcoNet.Json2String(device[Key.WIFI_NAME]));
            this.ID = SOLNOTECRheemEcoNet.Json2String(device[Key.DSN]);
            SerialNumber = ID;
            Manufacturer = D.MFG;
            Model = D.MODEL;
            hasThermostat = true;
            hasSync = true;
            useSingleSetPoint = false;
            isCentigrade = false;
            // Update must run before UpdateState, because UpdateState reads _rawModes,
            // _rawFanModes, hasHumidity and hasCurrentTemp, which Update sets.
            Update();
            UpdateState();
        }

        private void UpdateName(string newName) { this.deviceName = newName; }

        private void UpdateDeadBand(double newDeadBand) { this.deadband = newDeadBand; }

        private void UpdateRunningStatus(string newStatus) { this.runningStatus = newStatus; }

        public override string ToString()
        {
            return base.ToString() + "|RunningStatus: " + runningStatus + "%";
        }

        /// <summary>
        /// Runs only from the constructor, so the mode and fan tables come from the first JSON
        /// snapshot; later Update or Replace calls never rebuild them, and entries are never
        /// removed.
        /// </summary>
        private void Update()
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:Update");
            // Build Modes and FanModes
            this._rawModes = SOLNOTECRheemEcoNet.JsonArray2List(this._deviceJson, Key.EQUIP_CURRENT_MODE);
            // Maps each parsed mode name to its list index as a string. If the raw list parses to
            // OFF, HEAT, COOL, modes gets OFF→"0", HEAT→"1", COOL→"2". When two raw entries parse
            // to the same name, such as AUTO, the first index is kept. Blank names are skipped.
            for (int i = 0; i < this._rawModes.Count; i++)
            {
                var mode = ParseMode(this._rawModes[i]);
                if (mode.Length > 0 && !modes.ContainsKey(mode))
                {
                    modes[mode] = i.ToString();
                }
            }
            // Fan modes are built the same way as modes: first index wins and blanks are skipped.
            this._rawFanModes = SOLNOTECRheemEcoNet.JsonArray2List(this._deviceJson, Key.UV_FAN_MODE);
            for (int i = 0; i < this._rawFanModes.Count; i++)
            {
                var fanMode = ParseFanMode(this._rawFanModes[i]);
                if (fanMode.Length > 0 && !fanModes.ContainsKey(fanMode))
                {
                    fanModes[fanMode] = i.ToString();
                }
            }

            // Humidity and current temperature count as supported only if their keys were in the
            // first snapshot; UpdateState skips them otherwise.
            hasHumidity = this._deviceJson[Key.UV_RH] != null;
            hasCurrentTemp = this._deviceJson[Key.UV_TEMP] != null;

            //These appear to be fixed values
            heat.step = 1;
            cool.step = 1;
            auto.step = 1;
        }

        /// <summary>
        /// Compares the normalized raw string against the known keys. Unknown values fall through
        /// to CleanString rather than being dropped, so they still appear as selectable modes.
        /// </summary>
        internal static string ParseMode(string mode)
        {
            switch (SOLNOTECRheemEcoNet.NormalizeString(mode))
            {
                case Key.MODE_OFF:
                    return "OFF";
                case Key.MODE_COOL:
                    return "COOL";
                case Key.MODE_HEAT:
                    return "HEAT";
                case Key.MODE_EMERGENCY:
                    return cEmergency;
                case Key.MODE_AUTO:
                case Key.MODE_BOTH:
                    return "AUTO";
                case Key.MODE_FAN_ONLY:
                    return "FAN";

                case "":
                    return string.Empty;
            }

            return SOLNOTECRheemEcoNet.CleanString(mode);
        }

        internal static string ParseFanMode(string fanMode)
        {
            switch (SOLNOTECRheemEcoNet.NormalizeString(fanMode))
            {
                case Key.FAN_AUTO:
                    return "AUTO";
                case Key.FAN_HIGH:
                    return "HIGH";
                case Key.FAN_LOW:
                    return "LOW";
                case "":
                    return string.Empty;
            }

            return SOLNOTECRheemEcoNet.CleanString(fanMode);
        }

        private string GetJsonState()
        {
            // Builds a snapshot string that includes this object's ToString output. Update and
            // Replace compare one taken before the change with one taken after to decide whether
            // anything a caller sees has changed.
            return string.Format("{0}:Name={1}:heat.value={2},cool.value={3},auto.value={4}:currentFanMode={5}:humidity={6}", this, Name, heat, cool, auto, currentFanMode, humidity);
        }

        /// <summary>
        /// Merges a partial device object into the stored JSON and re-derives state. It returns
        /// true only if the snapshot string differs afterwards.
        /// </summary>
        internal bool Update(JObject device)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:Update(JObject) called");
            lock (this._jsonLock)
            {
                var startingJson = GetJsonState();
                SOLNOTECRheemEcoNet.DeepMerge(this._deviceJson, device);
                UpdateState();
                return GetJsonState() != startingJson;
            }
        }

        /// <summary>
        /// Swaps in a full device object. If the new object has no UUV_OPTIONS, the previous value
        /// is copied over so that entry is not lost.
        /// </summary>
        internal bool Replace(JObject device)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:Replace(JObject) called");
            lock (this._jsonLock)
            {
                var startingJson = GetJsonState();
                var oldOption = this._deviceJson[Key.UUV_OPTIONS];
                this._deviceJson = (JObject)device.DeepClone();
                if (oldOption != null && this._deviceJson[Key.UUV_OPTIONS] == null)
                    this._deviceJson[Key.UUV_OPTIONS] = oldOption.DeepClone();
                UpdateState();
                return GetJsonState() != startingJson;
            }
        }

        /// <summary>
        /// Out-of-range ids, including the -1 used when the value is missing, give an empty string
        /// so the caller can try another lookup.
        /// </summary>
        private string ParseModeId(int modeId)
        {
            if (modeId < 0 || modeId >= this._rawModes.Count)
            {
                return string.Empty;
            }
            return ParseMode(this._rawModes[modeId]);
        }

        private void UpdateState()
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:UpdateState");
            // Update the device class from the device JSON object
            var newName = SOLNOTECRheemEcoNet.Json2String(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.WIFI_NAME));
            if (newName.Length == 0)
            {
                newName = SOLNOTECRheemEcoNet.Json2String(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UUV_LOCATION));
            }
            // Name falls back in this order: WIFI_NAME, then UUV_LOCATION, then the name captured
            // at construction, then the ID.
            Name = newName.Length > 0 ? newName : (deviceName.Length > 0 ? deviceName : this.ID);

            // A missing CONNECTED key counts as available. A present value counts as unavailable
            // only when it reads as 0, with 1 passed as the fallback.
            this.isAvailable = this._deviceJson[Key.CONNECTED] == null || SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.CONNECTED), 1) != 0;

            // The mode is read first as an index into _rawModes. If that fails, the EQUIP_MODE
            // child of the same key is read as text.
            var modeId = (int)SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.EQUIP_CURRENT_MODE), -1);
            string rawMode = ParseModeId(modeId);
            if (rawMode.Length == 0)
            {
                rawMode = ParseMode(SOLNOTECRheemEcoNet.Json2String(SOLNOTECRheemEcoNet.JsonObject(this._deviceJson, Key.EQUIP_CURRENT_MODE)?[Key.EQUIP_MODE]));
            }
            // When no mode can be read, currentMode and acMode keep their previous values, and
            // isOn is then based on that old mode.
            if (rawMode.Length > 0)
            {
                this.currentMode = rawMode;
                this.acMode = modes.ContainsKey(rawMode) ? modes[rawMode] : this.acMode;
            }

            this.isOn = currentMode != "OFF";

            int fanId = (int)SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UV_FAN_MODE), -1);
            // Fan ids outside the raw list leave currentFanMode unchanged.
            if (fanId >= 0 && fanId < this._rawFanModes.Count)
            {
                this.currentFanMode = ParseFanMode(this._rawFanModes[fanId]);
            }
            if (hasCurrentTemp)
            {
                this.currentTemp = SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UV_TEMP), currentTemp);
            }
            if (hasHumidity)
            {
                this.humidity = SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UV_RH), humidity);
            }
            // Deadband and the setpoints pass their current values as fallbacks, so a missing key
            // keeps the last known value.
            UpdateDeadBand(SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UUV_HYSTERESIS_BAND), deadband));
            UpdateRunningStatus(SOLNOTECRheemEcoNet.Json2String(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UUV_RUNNING_PHASE)));

            // Heat limits default to 50–90 and cool limits to 60–92 when the child values are
            // missing. With those defaults, auto spans 50–92.
            heat.min = SOLNOTECRheemEcoNet.JsonChildDouble(this._deviceJson, Key.UUV_HEAT_COOL, Key.UUV_MIN, 50);
            heat.max = SOLNOTECRheemEcoNet.JsonChildDouble(this._deviceJson, Key.UUV_HEAT_COOL, Key.UUV_MAX, 90);
            heat.value = SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UUV_HEAT_COOL), heat.value);

            cool.min = SOLNOTECRheemEcoNet.JsonChildDouble(this._deviceJson, Key.UUV_COOL_HEAT, Key.UUV_MIN, 60);
            cool.max = SOLNOTECRheemEcoNet.JsonChildDouble(this._deviceJson, Key.UUV_COOL_HEAT, Key.UUV_MAX, 92);
            cool.value = SOLNOTECRheemEcoNet.Json2Double(SOLNOTECRheemEcoNet.JsonValue(this._deviceJson, Key.UUV_COOL_HEAT), cool.value);

            auto.min = Math.Min(heat.min, cool.min);
            auto.max = Math.Max(heat.max, cool.max);
            // Set AUTO to be equal to the middle of COOL and HEAT
            switch (currentMode)
            {
                case "COOL":
                    auto.value = cool.value;
                    break;
                case "AUTO":
                    // Math.Round uses banker's rounding: heat 68 and cool 75 give 71.5, which
                    // becomes 72.
                    auto.value = Math.Round((heat.value + cool.value) / 2);
                    break;
                default:
                    auto.value = heat.value;
                    break;
            }
        }

        internal void SetUnavailable()
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:SetUnavailable");
            this.isAvailable = false;
        }

        private void Submit(JObject json)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:Submit:{json.ToString(Formatting.None)}");
            // Only sends; local state is not touched here.
            this.driver.SendControlCommands(deviceName, ID, json);
        }

        public override void sendModeCommand(string mode)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:sendModeCommand:{mode}");
            string newMode;
            // Unknown or null names send nothing. A known name's stored index is sent as an
            // integer, so HEAT→"1" sends 1.
            if (!modes.TryGetValue(mode ?? string.Empty, out newMode))
            {
                return;
            }

            this.Submit(
                new JObject
                {
                    [Key.EQUIP_CURRENT_MODE] = int.Parse(newMode),
                }
            );
        }

        public override void sendFanCommand(string command)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:sendFanCommand:{command}");
            string newFanMode;
            // Fan names are looked up and sent the same way as modes.
            if (!fanModes.TryGetValue(command ?? string.Empty, out newFanMode))
            {
                return;
            }

            this.Submit(
                new JObject
                {
                    [Key.UV_FAN_MODE] = int.Parse(newFanMode)
                }
            );
        }

        /// <summary>
        /// Clamps to the range, then rounds. With range 50–90, 95.4 gives 90, and 72.5 gives 72
        /// because ties round to even.
        /// </summary>
        private static int RoundTemp(double temp, SOLNOTECRange range)
        {
            return (int)Math.Round(Math.Min(range.max, Math.Max(range.min, temp)));
        }

        public override void setHeatTemp(double temp)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:HeatTemp:{temp}");
            var heatSetPoint = RoundTemp(temp, heat);
            // In AUTO, cool is pushed up to keep the deadband. For example, with deadband 2, cool
            // 73 and a heat request of 72, 73 < 74, so both are sent: heat 72 and cool 74, with
            // cool clamped to its range.
            if (this.currentMode == "AUTO" && cool.value < heatSetPoint + deadband)
            {
                this.Submit(
                    new JObject
                    {
                        [Key.UUV_HEAT_COOL] = heatSetPoint,
                        [Key.UUV_COOL_HEAT] = RoundTemp(heatSetPoint + deadband, cool)
                    }
                );
            }
            else
            {
                this.Submit(
                    new JObject
                    {
                        [Key.UUV_HEAT_COOL] = heatSetPoint
                    }
                );
            }
        }

        public override void setCoolTemp(double temp)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:CoolTemp:{temp}");
            var coolSetPoint = RoundTemp(temp, cool);
            // In AUTO, heat is pushed down to keep the deadband. For example, with heat 70 and a
            // cool request of 71, 70 > 69, so both are sent: heat 69 and cool 71.
            if (this.currentMode == "AUTO" && heat.value > coolSetPoint - deadband)
            {
                this.Submit(
                    new JObject
                    {
                        [Key.UUV_HEAT_COOL] = RoundTemp(coolSetPoint - deadband, heat),
                        [Key.UUV_COOL_HEAT] = coolSetPoint
                    }
                );
            }
            else
            {
                this.Submit(
                    new JObject
                    {
                        [Key.UUV_COOL_HEAT] = coolSetPoint
                    }
                );
            }
        }

        public override void setAutoTemp(double temp)
        {
            onConsole?.Invoke($"RheemThermostat:{ID}:AutoTemp:{temp}:{currentMode}");
            switch (currentMode)
            {
                case "COOL":
                    setCoolTemp(temp);
                    break;
                case "AUTO":
                    // Keeps the current spread, but never less than the deadband, centred on the
                    // request. Heat 68 and cool 76 give a band of 4, so a request of 74 sends 70
                    // and 78. Heat 70 and cool 71 give max(1, 2) / 2 = 1, so a request of 72 sends
                    // 71 and 73.
                    var band = Math.Max(cool.value - heat.value, deadband) / 2;
                    this.Submit(
                        new JObject
                        {
                            [Key.UUV_HEAT_COOL] = RoundTemp(temp - band, heat),
                            [Key.UUV_COOL_HEAT] = RoundTemp(temp + band, cool)
                        }
                    );
                    break;
                // HEAT, OFF, emergency heat and any other mode adjust the heat setpoint.
                default:
                    setHeatTemp(temp);
                    break;
            }
        }

        /// <summary>
        /// Asks the driver to poll; fresh state comes back later through Update or Replace.
        /// </summary>
        public override void sync() { onConsole?.Invoke($"RheemThermostat:{ID}:Sync"); driver.Poll(); }
    }
}
