/*
 * One command of an appliance, which the user can give while it is enabled.
 */
namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECApplianceCommand
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public bool enabled { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", name, enabled ? "enabled" : "disabled");
        }
    }
}
