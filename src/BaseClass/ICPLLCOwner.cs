/*
 * What the host hands a device list: the panel it shows on, and the settings for it.
 */
using Crestron.SimplSharpPro.DeviceSupport;

namespace SOLNOTEC.BaseClass
{
    public interface ICPLLCOwner
    {
        BasicTriList panel { get; }
        CPLLCSettings settings { get; }
    }
}
