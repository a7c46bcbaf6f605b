/*
 * A list of `number` buttons on a panel from firstJoin on: button i shows its label on serial
 * join firstJoin + i and its active feedback on digital join firstJoin + i.
 */
using System.Collections.Generic;
using Crestron.SimplSharpPro.DeviceSupport;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly BasicTriList panel;
        protected readonly uint firstJoin;
        protected readonly int number;

        public CPLLCSDKExtensionUIButtonList(BasicTriList panel, int coverType, uint firstJoin, string item, int number)
        {
            this.panel = panel;
            this.firstJoin = firstJoin;
            this.number = number;
        }

        /// <summary>Shows the labels on the buttons in order; buttons past the labels are blank.</summary>
        public void setLabels(List<string> labels)
        {
            for (int i = 0; i < number; i++)
                panel.StringInput[firstJoin + (uint)i].StringValue = i < labels.Count ? labels[i] : string.Empty;
        }

        protected string label(int i) { return panel.StringInput[firstJoin + (uint)i].StringValue; }

        protected BoolInputSig feedback(int i) { return panel.BooleanInput[firstJoin + (uint)i]; }
    }
}
