/*
 * One setting of an appliance: an on/off switch, or a number within limits when isNumber.
 */
namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// isNumber decides which field matters: value within min and max for a number setting, isOn
    /// for a switch.
    /// </summary>
    public class SOLNOTECApplianceSetting
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public bool isNumber { get; set; }
        public double min { get; set; }
        public double max { get; set; }
        public double step { get; set; }
        public string units { get; set; } = string.Empty;
        public double value { get; set; }
        public bool isOn { get; set; }

        public override string ToString()
        {
            // A number setting named Temp at 120 with units °F and limits 110 and 140 prints
            // "Temp=120°F (110-140)". A switch prints "Temp=on".
            return isNumber
                ? string.Format("{0}={1}{2} ({3}-{4})", name, value, units, min, max)
                : string.Format("{0}={1}", name, isOn ? "on" : "off");
        }
    }
}
