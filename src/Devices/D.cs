/*
 * What a thermostat reports of its maker and model.
 */
namespace SOLNOTEC.Devices
{
    public static class D
    {
        public const string MFG = "Rheem";
        public const string MODEL = "EcoNet Thermostat";
    }
}
