/*
 * What the host shows of an appliance's state.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECApplianceStatus { offline, off, running, idle }
}
