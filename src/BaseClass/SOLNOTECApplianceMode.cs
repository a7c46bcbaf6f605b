/*
 * One mode of an appliance: its choices and the one in force.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECApplianceMode
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public List<string> choices { get; set; } = new List<string>();
        public string value { get; set; } = string.Empty;

        public override string ToString()
        {
            return string.Format("{0}={1} [{2}]", name, value, string.Join("/", choices));
        }
    }
}
