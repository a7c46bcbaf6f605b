/*
 * The host's generic appliance: identity, status, alerts, settings, modes, commands and detail
 * lines, set by a driver's device class, and the user's actions, which that class carries out.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// The host prints ToString and each entry of settings, modes, commands and details joined with
    /// ", ".
    /// </summary>
    public abstract class SOLNOTECApplianceDevice
    {
        /// <summary>
        /// Set by the driver to its debug log or to null.
        /// </summary>
        public Action<string> onConsole;

        public string ID { get; protected set; } = string.Empty;
        public string Name { get; protected set; } = string.Empty;
        public string SerialNumber { get; protected set; } = string.Empty;
        public string Manufacturer { get; protected set; } = string.Empty;
        public string Model { get; protected set; } = string.Empty;
        public string applianceType { get; protected set; } = string.Empty;
        public bool isCelsius { get; protected set; }

        public bool isAvailable { get; protected set; }
        public bool isOn { get; protected set; }
        public DateTime lastSeen { get; protected set; }
        public SOLNOTECApplianceStatus status { get; protected set; }
        /// <summary>
        /// ToString shows this text, not the status value.
        /// </summary>
        public string statusText { get; protected set; } = string.Empty;

        public List<string> alerts { get; } = new List<string>();
        public string lastAlert { get; protected set; } = string.Empty;
        public DateTime lastAlertTime { get; protected set; }

        /// <summary>
        /// settings, modes and commands cannot be replaced, only filled in place. details has a
        /// protected setter, so a subclass may swap the whole list.
        /// </summary>
        public List<SOLNOTECApplianceSetting> settings { get; } = new List<SOLNOTECApplianceSetting>();
        public List<SOLNOTECApplianceMode> modes { get; } = new List<SOLNOTECApplianceMode>();
        public List<SOLNOTECApplianceCommand> commands { get; } = new List<SOLNOTECApplianceCommand>();
        public List<string> details { get; protected set; } = new List<string>();

        /// <summary>
        /// Program calls setSetting for "on"/"off" input and setSettingValue for a parsed number.
        /// setMode always receives cMode as its id.
        /// </summary>
        public abstract void setSetting(string id, bool on);
        public abstract void setSettingValue(string id, double value);
        public abstract void setMode(string id, string choice);
        public abstract void setCommand(string id);

        /// <summary>
        /// The model is shown in brackets next to the type, with statusText as the last field.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} ({2}, {3})|Available: {4}|On: {5}|Status: {6}",
                ID, Name, applianceType, Model, isAvailable, isOn, statusText);
        }
    }
}
