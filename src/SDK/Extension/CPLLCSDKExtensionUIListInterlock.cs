/*
 * A button list where only one option is active at a time.
 */
namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(Crestron.SimplSharpPro.DeviceSupport.BasicTriList panel, int coverType, uint firstJoin, string item, int number)
            : base(panel, coverType, firstJoin, item, number)
        {
        }

        /// <summary>The active option's label, "" when none is active.</summary>
        public string Current
        {
            get
            {
                for (int i = 0; i < number; i++)
                    if (feedback(i).BoolValue)
                        return label(i);
                return string.Empty;
            }
        }

        /// <summary>Makes the button labelled mode active and every other inactive.</summary>
        public void setMode(string mode)
        {
            for (int i = 0; i < number; i++)
                feedback(i).BoolValue = label(i).Length > 0 && label(i) == mode;
        }
    }
}
