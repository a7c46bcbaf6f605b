/*
 * Runs the driver end to end through a fresh Rig per test: discovery at Start, what a Poll does
 * while the cloud server is gone and after it returns, and debug output switched by a flag file.
 * The cloud is controlled by disposing or recreating its server and by editing the shared
 * documents, and the results are read from the recorded host callbacks and the captured console.
 */
using System;
using System.IO;
using System.Linq;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using Xunit;

public class DriverTests
{
    [Fact]
    public void StartDiscoversBothKindsAndTellsTheHost()
    {
        using (var rig = new Rig())
        {
            // The expected order puts thermostats before water heaters, so index 2 is the first
            // heater, W200; each ID is read through whichever of the two types the added object
            // is.
            Assert.Equal(new[] { "T100", "T101", "W200", "W201" }, rig.added.Select(d => d is RheemThermostat t ? t.ID : ((RheemWaterHeater)d).ID));
            Assert.IsType<RheemWaterHeater>(rig.added[2]);
        }
    }

    [Fact]
    public void AFailedPollMakesEveryDeviceUnavailableUntilTheNextGoodOne()
    {
        using (var rig = new Rig())
        {
            // Closing the server's listener makes the next Poll fail; all four devices are then
            // expected in changed and unavailable, with the heater's status text "Offline".
            rig.cloud.Dispose();
            rig.driver.Poll();
            Assert.Equal(4, rig.changed.Count);
            Assert.False(rig.T("T100").isAvailable || rig.T("T101").isAvailable || rig.W("W200").isAvailable);
            Assert.Equal("Offline", rig.W("W201").statusText);
            // A command sent while offline is expected to record exactly one exception and leave
            // the mode at the document's HEAT.
            rig.T("T100").sendModeCommand("COOL");
            Assert.Single(rig.errors);
            Assert.Equal("HEAT", rig.T("T100").currentMode);

            // A new server on the same port and the same documents array brings the stored state
            // back, so the next Poll reports all four again (changed goes from 4 to 8);
            // reassigning rig.cloud lets Rig.Dispose close this new listener.
            rig.cloud = new EcoNetCloud(rig.documents, rig.port);
            rig.driver.Poll();
            Assert.Equal(8, rig.changed.Count);
            Assert.True(rig.T("T100").isAvailable && rig.W("W201").isAvailable);
            Assert.Equal("Ready", rig.W("W201").statusText);
        }
    }

    [Fact]
    public void TheFlagFileTurnsDebugOutputOnAndOff()
    {
        // The flag file is named after the driver's assembly inside a new temporary folder, so no
        // other run's folder affects it.
        SOLNOTECDebugUI.fsDir = Directory.CreateTempSubdirectory().FullName;
        string flag = Path.Combine(SOLNOTECDebugUI.fsDir, typeof(SOLNOTECRheemEcoNet).Assembly.GetName().Name);
        using (var rig = new Rig())
        {
            var console = new StringWriter();
            TextWriter before = Console.Out;
            // Console output goes to a StringWriter so the printed lines can be checked; the
            // finally restores the previous writer even when an assertion fails.
            Console.SetOut(console);
            try
            {
                Assert.Null(rig.driver.onConsole);
                File.WriteAllText(flag, "");
                // The switch is picked up asynchronously, so Rig.Wait polls for it.
                Rig.Wait(() => rig.T("T100").onConsole != null);
                rig.T("T100").sync();
                File.Delete(flag);
                Rig.Wait(() => rig.driver.onConsole == null && rig.W("W200").onConsole == null);
                // With the flag gone this second sync must print nothing, which the single "Sync"
                // line assertion below checks.
                rig.T("T100").sync();
            }
            finally
            {
                Console.SetOut(before);
            }
            string[] lines = console.ToString().Split(Environment.NewLine);
            Assert.Contains("SOLNOTECRheemEcoNet: RheemThermostat:T100:Sync", lines);
            Assert.Single(lines, l => l.EndsWith("Sync"));
            Assert.Contains(lines, l => l.EndsWith("debug switch turned off"));
        }
    }
}
