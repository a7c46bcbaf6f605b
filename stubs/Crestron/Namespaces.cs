// Stand-in for Crestron's SDK: namespaces that only a using directive of the driver names; each
// holds the least that lets that directive compile.
namespace Crestron.SimplSharpPro.Keypads
{
    public static class Keypads { }
}

namespace Crestron.SimplSharpPro.UI
{
    public static class UI { }
}

namespace Crestron.DeviceDrivers.SDK
{
    public static class SDK { }
}
