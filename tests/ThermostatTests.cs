/*
 * Checks RheemThermostat against the sample documents served through Rig: reading state, reporting
 * changes on Poll, writing mode, fan and setpoints into the stored document, and sync. Tests
 * change the cloud's data through rig.Doc and then read back either the thermostat or the
 * document, so each check covers both directions of the driver's conversion.
 */
using System.Linq;
using SOLNOTEC.Devices;
using Xunit;

public class ThermostatTests
{
    [Fact]
    public void StateComesFromTheDocument()
    {
        using (var rig = new Rig())
        {
            RheemThermostat t = rig.T("T100");
            Assert.Equal(("Hallway", true, "HEAT", "1", "AUTO"), (t.Name, t.isAvailable, t.currentMode, t.acMode, t.currentFanMode));
            Assert.Equal((70.0, 45.0, 2.0, "Heating"), (t.currentTemp, t.humidity, t.deadband, t.runningStatus));
            Assert.Equal((68.0, 50.0, 90.0, 76.0, 60.0, 92.0), (t.heat.value, t.heat.min, t.heat.max, t.cool.value, t.cool.min, t.cool.max));
            Assert.Equal("OFF HEAT COOL AUTO FAN", string.Join(" ", t.modes.Keys));
            // Mode 4 is expected to give FAN and acMode "4", matching FAN's place counted from 0
            // in the keys "OFF HEAT COOL AUTO FAN".
            rig.Doc("T100")["mode"]["value"] = 4;
            rig.driver.Poll();
            Assert.Equal(("FAN", "4"), (t.currentMode, t.acMode));

            // No index: the mode is read from the text child; the name falls back to the location.
            RheemThermostat basement = rig.T("T101");
            Assert.Equal(("Basement", "COOL", "HIGH", false), (basement.Name, basement.currentMode, basement.currentFanMode, basement.hasHumidity));
            Assert.Equal("4", basement.modes[RheemThermostat.cEmergency]);
            Assert.Equal(75.0, basement.auto.value);
        }
    }

    [Fact]
    public void PollReportsOnlyVisibleChanges()
    {
        using (var rig = new Rig())
        {
            // A Poll over unchanged documents must add nothing to changed.
            rig.driver.Poll();
            Assert.Empty(rig.changed);
            // Numbers may come as text or as a bool.
            rig.Doc("T100")["temperature"] = " 71.5";
            rig.Doc("T100")["connected"] = false;
            rig.driver.Poll();
            Assert.Equal(new object[] { rig.T("T100") }, rig.changed);
            Assert.Equal((71.5, false), (rig.T("T100").currentTemp, rig.T("T100").isAvailable));
        }
    }

    [Fact]
    public void ModeAndFanWriteTheIndexAndMergeTheReply()
    {
        using (var rig = new Rig())
        {
            RheemThermostat t = rig.T("T100");
            // COOL is written as 2 into mode and HIGH as 2 into fanMode; auto.value is then
            // expected to match the cool setpoint, 76.
            t.sendModeCommand("COOL");
            t.sendFanCommand("HIGH");
            Assert.Equal((2, 2), ((int)rig.Doc("T100")["mode"]["value"], (int)rig.Doc("T100")["fanMode"]["value"]));
            Assert.Equal(("COOL", "HIGH", 76.0), (t.currentMode, t.currentFanMode, t.auto.value));
            Assert.Equal(2, rig.changed.Count);

            // An unknown mode and a null fan write nothing and report no change, so mode stays 2.
            t.sendModeCommand("Dry");
            t.sendFanCommand(null);
            Assert.Equal(2, rig.changed.Count);
            Assert.Equal(2, (int)rig.Doc("T100")["mode"]["value"]);
        }
    }

    [Fact]
    public void SetpointsAreClampedRoundedAndKeepTheDeadbandInAuto()
    {
        using (var rig = new Rig())
        {
            RheemThermostat t = rig.T("T100");
            // 95.4 is clamped to the heat maximum 90 and the cool setpoint stays 76.
            t.setHeatTemp(95.4);
            Assert.Equal((90, 76), ((int)rig.Doc("T100")["heatSetpoint"]["value"], (int)rig.Doc("T100")["coolSetpoint"]["value"]));

            t.sendModeCommand("AUTO");
            // In AUTO the deadband of 2 is kept: heat 75.4 rounds to 75 and pushes cool to 77;
            // cool 74 pulls heat to 72; auto 80 gives 79 and 81, one on each side.
            t.setHeatTemp(75.4);
            Assert.Equal((75, 77), ((int)rig.Doc("T100")["heatSetpoint"]["value"], (int)rig.Doc("T100")["coolSetpoint"]["value"]));
            t.setCoolTemp(74);
            Assert.Equal((72, 74), ((int)rig.Doc("T100")["heatSetpoint"]["value"], (int)rig.Doc("T100")["coolSetpoint"]["value"]));
            t.setAutoTemp(80);
            Assert.Equal((79, 81), ((int)rig.Doc("T100")["heatSetpoint"]["value"], (int)rig.Doc("T100")["coolSetpoint"]["value"]));
            Assert.Equal(80.0, t.auto.value);
        }
    }

    [Fact]
    public void SyncPollsAtOnce()
    {
        using (var rig = new Rig())
        {
            // sync is expected to poll at once, so the new runningStatus shows without calling
            // Poll.
            rig.Doc("T101")["runningStatus"] = "Cooling";
            rig.T("T101").sync();
            Assert.Equal("Cooling", rig.T("T101").runningStatus);
        }
    }
}
