/*
 * Gives a device button list an interlocked on-screen list, where only one option is active at a
 * time. newList builds that list from the panel and the cover type in settings. Current and
 * setMode cast _list back to the interlocked type to read or change the active option.
 */
#region Using directives

using SOLNOTEC.SDK.Extension;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro.DeviceSupport;
using Crestron.SimplSharpPro.Keypads;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK;
using Crestron.SimplSharpPro.UI;

#endregion

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
    {
        #region Constructors
        public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
            :base(owner, device, item, number)
        {
        }


        #endregion

        #region Methods

        protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            onConsole?.Invoke(string.Format("{0} Device list {1} initialized with 100 CoverType and {2} items", this.deviceInfo().Name, item, number));
            return new CPLLCSDKExtensionUIListInterlock(this.parentPanel(), this.settings().coverType, 100, item, number);
        }
        #endregion
        #region Properties

        public string Current
        {
            get
            {
                // The as cast with ?? means a null or non-interlocked list yields an empty string
                // rather than throwing.
                return (this._list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;
            }
        }

        #endregion



        /// <summary>
        /// The mode change is logged even when _list is not interlocked and the call is skipped.
        /// </summary>
        public void setMode(string mode)
        {
            this.onConsole?.Invoke("Set InterlockList mode " + deviceInfo().Name + " to " + mode);
            (this._list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
        }
    }
}
