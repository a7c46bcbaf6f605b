/*
 * Shows a device's list buttons on its owner's panel. newList builds the on-screen list; a
 * subclass overrides it for another kind of list.
 */
using Crestron.SimplSharpPro.DeviceSupport;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    public class CPLLCSDKDeviceButtonList
    {
        public System.Action<string> onConsole;
        protected CPLLCSDKExtensionUIButtonList _list;
        private readonly ICPLLCOwner _owner;
        private readonly SOLNOTECListButtonsDevice _device;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number = 10)
        {
            _owner = owner;
            _device = device;
            _list = newList(item, number);
            _list.setLabels(device.buttons);
        }

        public SOLNOTECListButtonsDevice deviceInfo() { return _device; }

        public BasicTriList parentPanel() { return _owner.panel; }

        public CPLLCSettings settings() { return _owner.settings; }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(parentPanel(), settings().coverType, 100, item, number);
        }
    }
}
