/*
 * A device as a panel list shows it: its name and the labels of its list buttons.
 */
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECListButtonsDevice
    {
        public string Name { get; set; } = string.Empty;
        public List<string> buttons { get; set; } = new List<string>();
    }
}
