/*
 * Checks RheemWaterHeater against the sample documents served through Rig: status, settings,
 * modes, details and commands read from a document, new devices found on Poll, alert counts, and a
 * sequence of actions written to the cloud. Results are read from the heater or from the stored
 * document through rig.Doc.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using Xunit;

public class WaterHeaterTests
{
    [Fact]
    public void StateComesFromTheDocument()
    {
        using (var rig = new Rig())
        {
            RheemWaterHeater w = rig.W("W200");
            Assert.Equal(("Garage Heater", "Heat Pump Water Heater", SOLNOTECApplianceStatus.running, "Heating Base"), (w.Name, w.Model, w.status, w.statusText));
            // Each setting prints as name=value, with the temperature in F followed by its range.
            Assert.Equal("Away Status=on, Target Temperature=120F (110-140), Resume Normal Operation=off", string.Join(", ", w.settings));
            Assert.Equal("Operating Mode=Energy Saver [Off/Energy Saver/High Demand/Electric]", w.modes.Single().ToString());
            Assert.Equal("Hot Water: 66%|Life: 7 years|Leak: No leak|Alerts: 0", string.Join("|", w.details));
            Assert.True(w.commands.Single().enabled);

            RheemWaterHeater kitchen = rig.W("W201");
            Assert.Equal(("Ready", "Gas/Vacation/Heat Pump Mode"), (kitchen.statusText, string.Join("/", kitchen.modes.Single().choices)));
            Assert.Equal("Target Temperature=125F (90-140)", kitchen.settings.Single().ToString());

            // A plain electric type is no hybrid.
            rig.documents.Add(new JObject { ["applianceId"] = "W202", ["deviceName"] = "Electric Tank" });
            // A drSettingFlag of 0 is expected to show status Off, disable the command and turn
            // the first setting off.
            rig.Doc("W200")["drSettingFlag"] = 0;
            rig.driver.Poll();
            Assert.Equal(("Off", false, false), (w.statusText, w.commands.Single().enabled, w.settings[0].isOn));
            Assert.Equal("Storage Water Heater", rig.W("W202").Model);
        }
    }

    [Fact]
    public void AlertCountRiseRaisesOneAlertOnce()
    {
        using (var rig = new Rig())
        {
            // Only a rise in the count raises an alert: going to 3 raises one, a repeated 3 raises
            // none, and dropping to 2 raises none while details still show "Alerts: 2".
            rig.Doc("W201")["alertInfo"] = 3;
            rig.driver.Poll();
            rig.driver.Poll();
            rig.Doc("W201")["alertInfo"] = 2;
            rig.driver.Poll();
            Assert.Equal(new[] { "W201:Alert" }, rig.alerts);
            Assert.Equal(("Alert", "Alerts: 2"), (rig.W("W201").lastAlert, rig.W("W201").details.Last()));
        }
    }

    [Fact]
    public void ActionsAreWrittenInOrderAndTheRepliesMerged()
    {
        using (var rig = new Rig())
        {
            RheemWaterHeater w = rig.W("W200");
            // The five actions are expected in the document as drSettingFlag 1, the setpoint 150.4
            // clamped to the range top 140, mode 3 for "high demand" matched without regard to
            // case, and startCommand "away"; both waits are needed because the heater state and
            // the document update asynchronously.
            w.setSetting(RheemWaterHeater.cPower, false);
            w.setSettingValue(RheemWaterHeater.cTemperature, 150.4);
            w.setMode(RheemWaterHeater.cMode, "high demand");
            w.setSetting(RheemWaterHeater.cResume, true);
            w.setCommand(RheemWaterHeater.cAway);
            Rig.Wait(() => w.setPoint == 140 && w.modeText == "High Demand" && w.settings[2].isOn);
            Rig.Wait(() => rig.Doc("W200")["startCommand"] != null);
            Assert.Equal((1, 140, 3, "away"), ((int)rig.Doc("W200")["drSettingFlag"], (int)rig.Doc("W200")["temperatureSetpointStateC"]["value"],
                (int)rig.Doc("W200")["operationModesAndStates"]["value"], (string)rig.Doc("W200")["startCommand"]));
            Assert.True(w.isOn);
        }
    }
}
