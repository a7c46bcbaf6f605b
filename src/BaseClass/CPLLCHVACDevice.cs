/*
 * The host's generic thermostat: identity, capabilities and visible state, set by a driver's
 * device class, and the user's actions, which that class carries out. modes and fanModes map a
 * mode name to the device's own index as text.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// Program.describe prints ToString, and shown uses ID as the key for a thermostat's panel
    /// list.
    /// </summary>
    public abstract class CPLLCHVACDevice
    {
        /// <summary>
        /// The driver sets this to its log while debug is on and to null otherwise, so calls go
        /// through ?.Invoke.
        /// </summary>
        public Action<string> onConsole;

        public string ID { get; protected set; } = string.Empty;
        public string Name { get; protected set; } = string.Empty;
        public string SerialNumber { get; protected set; } = string.Empty;
        public string Manufacturer { get; protected set; } = string.Empty;
        public string Model { get; protected set; } = string.Empty;

        public bool hasThermostat { get; protected set; }
        public bool hasSync { get; protected set; }
        public bool useSingleSetPoint { get; protected set; }
        public bool isCentigrade { get; protected set; }
        public bool hasHumidity { get; protected set; }
        public bool hasCurrentTemp { get; protected set; }

        public bool isAvailable { get; protected set; }
        public bool isOn { get; protected set; }
        /// <summary>
        /// Compared exactly with the keys of modes when the host lights the active panel button.
        /// </summary>
        public string currentMode { get; protected set; } = string.Empty;
        public string acMode { get; protected set; } = string.Empty;
        public string currentFanMode { get; protected set; } = string.Empty;
        public double currentTemp { get; protected set; }
        public double humidity { get; protected set; }

        /// <summary>
        /// Its keys become the host's panel button labels.
        /// </summary>
        public Dictionary<string, string> modes { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> fanModes { get; } = new Dictionary<string, string>();
        /// <summary>
        /// These range objects cannot be replaced; a subclass changes their fields in place.
        /// </summary>
        public SOLNOTECRange heat { get; } = new SOLNOTECRange();
        public SOLNOTECRange cool { get; } = new SOLNOTECRange();
        public SOLNOTECRange auto { get; } = new SOLNOTECRange();

        /// <summary>
        /// Program passes mode and fan text straight from user input, and each subclass decides how
        /// to treat words it does not know.
        /// </summary>
        public abstract void sendModeCommand(string mode);
        public abstract void sendFanCommand(string command);
        public abstract void setHeatTemp(double temp);
        public abstract void setCoolTemp(double temp);
        public abstract void setAutoTemp(double temp);
        public abstract void sync();

        /// <summary>
        /// Numbers are formatted with the current culture, as in "T1 Den|Available: True|On:
        /// True|Mode: heat|Fan: auto|Temp: 70.5|Humidity: 40".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}|Available: {2}|On: {3}|Mode: {4}|Fan: {5}|Temp: {6}|Humidity: {7}",
                ID, Name, isAvailable, isOn, currentMode, currentFanMode, currentTemp, humidity);
        }
    }
}
