/*
 * Keeps a cloud water heater's JSON document and turns it into the generic appliance model:
 * status, name, settings, modes, commands and detail lines. The constructor deep-copies the first
 * document, builds the setting, mode and command lists once from the keys present then, and
 * applies the values. Later updates arrive through processData (merge) or processApplianceData
 * (replace); each re-runs applyData under _dataLock and reports whether the visible snapshot
 * changed. User actions become small JSON write objects handed to the driver's write queue. A rise
 * in the alert count leaves a pending alert, which takePendingPatch hands out once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

using Newtonsoft.Json.Linq;

namespace SOLNOTEC.Devices
{
    /// <summary>Water heater data-model adapter.</summary>
    public class RheemWaterHeater : SOLNOTECApplianceDevice
    {
        /// <summary>
        /// Ids of the settings, mode and command this class creates; the set* overrides dispatch on
        /// the same values, and cAlert is also the alert name registered and raised.
        /// </summary>
        public const string cPower = "enabled";
        public const string cTemperature = "setpoint";
        public const string cAway = "away";
        public const string cMode = "mode";
        public const string cResume = "resume";
        public const string cAlert = "Alert";

        private readonly SOLNOTECRheemEcoNet _driver;
        private readonly object _dataLock = new object();
        /// <summary>
        /// The device document as last merged or replaced; the constructor and processApplianceData
        /// both store a deep clone, so it does not share tokens with the caller's object.
        /// </summary>
        private JObject _data;
        /// <summary>
        /// Raw mode entries in the device's own order; operationModesAndStates is read and written
        /// as an index into this list, so it keeps every entry, including ones hidden from the
        /// choices.
        /// </summary>
        private List<string> _operationModes = new List<string>();
        /// <summary>
        /// -1 means no count has been seen yet, so the first applyData only records the count and
        /// raises no alert.
        /// </summary>
        private int _lastAlertCount = -1;
        // Alert raised since the last time it was taken.
        private string _pendingAlert = string.Empty;

        // =================================================================
        // Properties
        // =================================================================

        private string _deviceName = string.Empty;
        /// <summary>Device name.</summary>
        public string deviceName { get { return _deviceName; } private set { _deviceName = value; } }

        private string _genericType = string.Empty;
        /// <summary>Generic appliance type.</summary>
        public string genericType { get { return _genericType; } private set { _genericType = value; } }

        private string _runningText = string.Empty;
        /// <summary>Current heater running state.</summary>
        public string runningText { get { return _runningText; } private set { _runningText = value; } }

        private string _modeText = string.Empty;
        /// <summary>Current operating mode.</summary>
        public string modeText { get { return _modeText; } private set { _modeText = value; } }

        private double _setPoint;
        /// <summary>Target water temperature.</summary>
        public double setPoint { get { return _setPoint; } private set { _setPoint = value; } }

        private int _hotWater = -1;
        /// <summary>
        /// Hot water level 0-100, approximated from the heater-running
        /// measurement states. -1 when unknown.
        /// </summary>
        public int hotWater { get { return _hotWater; } private set { _hotWater = value; } }

        private int _alertCount;
        /// <summary>Number of active alerts.</summary>
        public int alertCount { get { return _alertCount; } private set { _alertCount = value; } }

        // =================================================================
        // Construction
        // =================================================================

        internal RheemWaterHeater(SOLNOTECRheemEcoNet driver, JObject jsonNode)
        {
            _driver = driver;
            // Deep clone so the stored document does not share tokens with the caller's JSON.
            _data = (JObject)jsonNode.DeepClone();
            deviceName = SOLNOTECRheemEcoNet.stripQuotes(jsonNode["name"]);
            ID = SOLNOTECRheemEcoNet.stripQuotes(jsonNode["applianceId"]);
            SerialNumber = ID;
            Manufacturer = "Rheem";
            applianceType = "Water Heater";
            isCelsius = false;
            // Registers the single alert name that applyData raises when the alert count grows.
            alerts.Add(cAlert);
            // Order matters: updateDeviceData fills _operationModes and the settings, modes and
            // commands that applyData looks up and updates; reversed, the first apply would find
            // none of them.
            updateDeviceData();
            applyData();
        }

        public override string ToString()
        {
            return string.Format("{0} Mode:{1} SetPoint:{2} Hot Water:{3}%",
                base.ToString(), modeText, setPoint, hotWater);
        }

        // =================================================================
        // Device data
        // =================================================================

        private void updateDeviceData()
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " Update Device Data");

            // The type text comes from deviceName, falling back to modelInfo when that is empty,
            // and only feeds the coarse Model chosen by genericModel.
            genericType = SOLNOTECRheemEcoNet.stripQuotes(_data["deviceName"]);
            if (genericType.Length == 0)
                genericType = SOLNOTECRheemEcoNet.stripQuotes(
                    SOLNOTECRheemEcoNet.part(_data, "modelInfo"));
            Model = genericModel(genericType);

            // Each setting, mode and command is added only if its key exists in the first
            // document; this method runs only from the constructor, so keys that appear later
            // never add controls.
            if (_data["drSettingFlag"] != null)
                settings.Add(new SOLNOTECApplianceSetting
                {
                    id = cPower,
                    name = "Away Status"
                });
            if (_data["temperatureSetpointStateC"] != null)
                settings.Add(new SOLNOTECApplianceSetting
                {
                    id = cTemperature,
                    name = "Target Temperature",
                    isNumber = true,
                    min = SOLNOTECRheemEcoNet.num(_data, "temperatureSetpointStateC", "setpointMin", 90),
                    max = SOLNOTECRheemEcoNet.num(_data, "temperatureSetpointStateC", "setpointMax", 140),
                    step = 1,
                    units = "F"
                });
            // Resume is offered when the first document has an acknowledge field or a nonzero
            // heater error code.
            if (_data["measurementErrorAcknowledge"] != null ||
                SOLNOTECRheemEcoNet.num(SOLNOTECRheemEcoNet.part(_data, "measurementHeaterErrorCode"), 0) != 0)
                settings.Add(new SOLNOTECApplianceSetting
                {
                    id = cResume,
                    name = "Resume Normal Operation"
                });

            // The choices drop the heat pump mode when drSettingFlag exists (see
            // isSelectableMode), while _operationModes keeps every entry so written indexes still
            // match the device's list.
            _operationModes = SOLNOTECRheemEcoNet.stringList(_data, "operationModesAndStates");
            List<string> choices = _operationModes
                .Where(isSelectableMode)
                .Select(m => SOLNOTECRheemEcoNet.stripQuotes(m))
                .ToList();
            if (choices.Count > 0)
                modes.Add(new SOLNOTECApplianceMode
                {
                    id = cMode,
                    name = "Operating Mode",
                    choices = choices
                });

            // Either the away or the vacation key enables the Away command, which setCommand sends
            // as startCommand.
            if (_data["awayMode"] != null || _data["vacationMode"] != null)
                commands.Add(new SOLNOTECApplianceCommand
                {
                    id = cAway,
                    name = "Away"
                });
        }

        /// <summary>
        /// Checks run in this order and the first hit wins: a type containing both an electric and
        /// a gas word gets the hybrid electric name, and anything unmatched gets the plain Water
        /// Heater name.
        /// </summary>
        private static string genericModel(string baseType)
        {
            string t = SOLNOTECRheemEcoNet.lowerStripped(baseType);
            if (t.Contains("electric") && (t.Contains("gas") || t.Contains("propane")))
                return "Hybrid Electric Water Heater";
            if (t.Contains("gas") || t.Contains("propane"))
                return "Gas Water Heater";
            if (t.Contains("heatpump") || t.Contains("hpwh"))
                return "Heat Pump Water Heater";
            if (t.Contains("tank"))
                return "Storage Water Heater";
            return "Water Heater";
        }

        private SOLNOTECApplianceSetting getSetting(string id)
        {
            return settings.FirstOrDefault(t => t.id == id);
        }

        // =================================================================
        // Data updates
        // =================================================================

        private string snapshot()
        {
            // Covers ToString (mode, set point, hot water), status text, settings, modes, details
            // and name; processData and processApplianceData compare it before and after an update
            // to decide whether anything visible changed.
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
                this, statusText, string.Join(",", settings.Select(t => t.ToString())),
                string.Join(",", modes), string.Join(",", details), Name);
        }

        internal bool processData(JObject json)
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " processData");
            lock (_dataLock)
            {
                string before = snapshot();
                // The partial update is merged into the stored document rather than replacing it,
                // so fields absent from the update keep their last values.
                SOLNOTECRheemEcoNet.merge(_data, json);
                applyData();
                return snapshot() != before;
            }
        }

        /// <summary>
        /// Replaces the full device document, keeping the earlier
        /// details block when the new one has none.
        /// </summary>
        internal bool processApplianceData(JObject json)
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " processApplianceData");
            lock (_dataLock)
            {
                string before = snapshot();
                // The old details block is captured before the replacement so it can be carried
                // over when the new document lacks one.
                JToken details = _data["applianceDetails"];
                _data = (JObject)json.DeepClone();
                if (details != null && _data["applianceDetails"] == null)
                    _data["applianceDetails"] = details.DeepClone();
                applyData();
                return snapshot() != before;
            }
        }

        /// <summary>Returns and clears the pending alert.</summary>
        internal string takePendingPatch()
        {
            lock (_dataLock)
            {
                // Read and clear happen together under the lock, so each raised alert is handed
                // out at most once.
                string pending = _pendingAlert;
                _pendingAlert = string.Empty;
                return pending;
            }
        }

        private void applyData()
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " applyData");
            string displayName = SOLNOTECRheemEcoNet.stripQuotes(SOLNOTECRheemEcoNet.part(_data, "displayName"));
            // Name falls back from displayName to the constructor's name to the appliance ID, each
            // used only when non-empty.
            Name = displayName.Length > 0 ? displayName : (deviceName.Length > 0 ? deviceName : ID);
            // Availability and power both count as true when their key is absent; when the key is
            // present, the value is read with 1 passed as the default and anything but 0 counts as
            // true.
            isAvailable = _data["isBound"] == null ||
                SOLNOTECRheemEcoNet.num(SOLNOTECRheemEcoNet.part(_data, "isBound"), 1) != 0;
            lastSeen = DateTime.Now;

            bool on = _data["drSettingFlag"] == null ||
                SOLNOTECRheemEcoNet.num(SOLNOTECRheemEcoNet.part(_data, "drSettingFlag"), 1) != 0;

            // The index selects from the constructor's mode list, e.g. index 1 in [Off, Electric]
            // gives Electric; -1 (the default passed) or an index past the list falls back to the
            // mode text in the last part of operationModesAndStates.
            int modeIndex = (int)SOLNOTECRheemEcoNet.num(
                SOLNOTECRheemEcoNet.part(_data, "operationModesAndStates"), -1);
            JObject modeInfo = SOLNOTECRheemEcoNet.lastPart(_data, "operationModesAndStates");
            string rawMode = SOLNOTECRheemEcoNet.stripQuotes(modeInfo?["mode"]);
            modeText = modeIndex >= 0 && modeIndex < _operationModes.Count
                ? SOLNOTECRheemEcoNet.stripQuotes(_operationModes[modeIndex])
                : SOLNOTECRheemEcoNet.stripQuotes(rawMode);
            // Heat pump mode is shown as off whatever drSettingFlag says, and that flag also
            // drives the status, the power setting and the Away command below.
            if (SOLNOTECRheemEcoNet.lowerStripped(modeText) == "heatpumpmode")
                on = false;
            isOn = on;

            // Keep the selectable mode's current value mirrored.
            SOLNOTECApplianceMode operatingMode = modes.FirstOrDefault(m => m.id == cMode);
            // The value is updated only when the text is one of the offered choices, so a hidden
            // heat pump mode leaves the previous value in place.
            if (operatingMode != null && operatingMode.choices.Contains(modeText))
                operatingMode.value = modeText;

            runningText = SOLNOTECRheemEcoNet.stripQuotes(
                SOLNOTECRheemEcoNet.stripQuotes(
                    SOLNOTECRheemEcoNet.part(_data, "measurementHeaterRunningState")));

            // Status precedence: offline, then off, then running with the device's own running
            // text, else idle shown as Ready.
            if (!isAvailable)
                setOfflineStatus();
            else if (!on)
            {
                status = SOLNOTECApplianceStatus.off;
                statusText = "Off";
            }
            else if (runningText.Length > 0)
            {
                status = SOLNOTECApplianceStatus.running;
                statusText = runningText;
            }
            else
            {
                status = SOLNOTECApplianceStatus.idle;
                statusText = "Ready";
            }

            SOLNOTECApplianceSetting power = getSetting(cPower);
            if (power != null)
                power.isOn = on;

            // The current setPoint is passed as the default, so an update without a readable set
            // point keeps the last value.
            setPoint = SOLNOTECRheemEcoNet.num(
                SOLNOTECRheemEcoNet.part(_data, "temperatureSetpointStateC"), setPoint);
            SOLNOTECApplianceSetting temperature = getSetting(cTemperature);
            if (temperature != null)
            {
                temperature.value = setPoint;
                // The limits are re-read on each apply with their current values as defaults, so
                // they stay at 90 and 140 only while the device never sends its own.
                temperature.min = SOLNOTECRheemEcoNet.num(
                    _data, "temperatureSetpointStateC", "setpointMin", temperature.min);
                temperature.max = SOLNOTECRheemEcoNet.num(
                    _data, "temperatureSetpointStateC", "setpointMax", temperature.max);
            }

            SOLNOTECApplianceSetting resume = getSetting(cResume);
            // The resume setting shows as on while measurementErrorAcknowledge reads nonzero.
            if (resume != null)
                resume.isOn = SOLNOTECRheemEcoNet.num(
                    SOLNOTECRheemEcoNet.part(_data, "measurementErrorAcknowledge"), 0) != 0;

            SOLNOTECApplianceCommand away = commands.FirstOrDefault(c => c.id == cAway);
            // Away can be used only while the heater counts as on.
            if (away != null)
                away.enabled = on;

            List<string> lines = new List<string>();
            // The hot water level is mapped from the same running-state text used for the status;
            // -1 means unmapped and adds no detail line.
            hotWater = hotWaterPercent(
                SOLNOTECRheemEcoNet.stripQuotes(
                    SOLNOTECRheemEcoNet.part(_data, "measurementHeaterRunningState")));
            if (hotWater >= 0)
                lines.Add(string.Format("Hot Water: {0}%", hotWater));
            string lifeText = SOLNOTECRheemEcoNet.stripQuotes(
                SOLNOTECRheemEcoNet.lastPart(_data, "productLifeEstimate")?["lifeEstimation"]);
            int lifePos = lifeText.LastIndexOf("Life Remaining:", StringComparison.Ordinal);
            if (lifePos >= 0)
                lines.Add("Life: " + SOLNOTECRheemEcoNet.stripQuotes(lifeText.Substring(lifePos + "Life Remaining:".Length)));
            // A leakStatus of 1 is shown as a leak; any other value reads as No leak, and the line
            // appears only when the key exists.
            if (_data["leakStatus"] != null)
                lines.Add("Leak: " +
                    (SOLNOTECRheemEcoNet.num(SOLNOTECRheemEcoNet.part(_data, "leakStatus"), 0) == 1
                        ? "Leak detected" : "No leak"));
            alertCount = (int)SOLNOTECRheemEcoNet.num(
                SOLNOTECRheemEcoNet.part(_data, "alertInfo"), 0);
            // The Alerts line appears only when alertInfo exists, while alertCount is set to 0
            // when it does not.
            if (_data["alertInfo"] != null)
                lines.Add(string.Format("Alerts: {0}", alertCount));
            // details is replaced as a whole on every apply, so lines for fields that vanish
            // disappear too.
            details = lines;

            // Only a rise raises an alert: counts 2 then 3 set lastAlert and queue it for
            // takePendingPatch, while 3 then 1 just records 1. Nothing is raised while
            // _lastAlertCount is still -1.
            if (_lastAlertCount >= 0 && alertCount > _lastAlertCount)
            {
                lastAlert = cAlert;
                lastAlertTime = DateTime.Now;
                _pendingAlert = cAlert;
            }
            _lastAlertCount = alertCount;
        }

        /// <summary>
        /// Approximates hot water level from the heater-running measurement
        /// states.
        /// </summary>
        private static int hotWaterPercent(string state)
        {
            // Matching ignores case, works by substring and checks full, base, highused, empty in
            // that order; e.g. ChargeBase gives 66. Null, empty or unmatched text gives -1.
            string s = (state ?? string.Empty).ToLowerInvariant();
            if (s.Length == 0)
                return -1;
            if (s.Contains("full") || s.Contains("chargefull"))
                return 100;
            if (s.Contains("base") || s.Contains("chargebase"))
                return 66;
            if (s.Contains("highused"))
                return 33;
            if (s.Contains("empty") || s.Contains("chargeempty"))
                return 0;
            return -1;
        }

        /// <summary>
        /// Internal so the owner can mark the device offline; it changes only availability and
        /// status, and the next applyData recomputes isAvailable from the document.
        /// </summary>
        internal void setOfflineStatus()
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " setOfflineStatus");
            isAvailable = false;
            status = SOLNOTECApplianceStatus.offline;
            statusText = "Offline";
        }

        private void sendWrite(JObject writePath)
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " sendWrite " + writePath.ToString(Newtonsoft.Json.Formatting.None));
            // Writes are not applied locally: displayed values change only when the device's data
            // comes back through processData or processApplianceData.
            _driver.queueWrite(deviceName, ID, writePath);
        }

        public override void setSetting(string id, bool on)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC: {0} setSetting {1}->{2}", ID, id, on));
            // Power writes drSettingFlag as 1 or 0, and resume writes the boolean acknowledge
            // flag; other ids are ignored.
            if (id == cPower)
                sendWrite(new JObject { ["drSettingFlag"] = on ? 1 : 0 });
            else if (id == cResume)
                sendWrite(new JObject { ["measurementErrorAcknowledge"] = on });
        }

        public override void setSettingValue(string id, double value)
        {
            onConsole?.Invoke(string.Format("SOLNOTEC: {0} setSettingValue {1}->{2}", ID, id, value));
            if (id != cTemperature)
                return;
            SOLNOTECApplianceSetting t = getSetting(cTemperature);
            if (t == null)
                return;
            // The value is clamped to the current limits, then rounded to a whole degree; with
            // limits 90 to 140, 150.4 sends 140 and 97.6 sends 98. Nothing is sent if the setting
            // was never created.
            int clamped = (int)Math.Round(Math.Min(t.max, Math.Max(t.min, value)));
            sendWrite(new JObject
            {
                ["temperatureSetpointStateC"] = clamped
            });
        }

        public override void setMode(string id, string choice)
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " setMode " + id + ": " + choice);
            if (id != cMode)
                return;
            // The choice is matched against the full raw list by its lowerStripped form, and its
            // position there is the value written; an unknown choice sends nothing.
            int index = _operationModes.FindIndex(m =>
                SOLNOTECRheemEcoNet.lowerStripped(m) == SOLNOTECRheemEcoNet.lowerStripped(choice));
            if (index < 0)
                return;
            JObject write = new JObject { ["operationModesAndStates"] = index };
            // Choosing a mode also writes drSettingFlag 1 when the device has that key, so the
            // heater is switched back on along with the new mode.
            if (_data["drSettingFlag"] != null)
                write["drSettingFlag"] = 1;
            sendWrite(write);
        }

        public override void setCommand(string id)
        {
            onConsole?.Invoke("SOLNOTEC: " + ID + " setCommand " + id);
            if (id == cAway)
                sendWrite(new JObject { ["startCommand"] = cAway });
        }

        private bool isSelectableMode(string mode)
        {
            // Heat pump mode is hidden from the choices only on devices that report drSettingFlag;
            // on others it is listed like any other mode.
            return SOLNOTECRheemEcoNet.lowerStripped(mode) != "heatpumpmode" ||
                _data["drSettingFlag"] == null;
        }
    }
}
