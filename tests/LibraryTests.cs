/*
 * Checks two library pieces against the Crestron stubs: OS version parsing from the console's
 * `version` reply, and an interlocked button list that writes to a panel's joins. Owner is the
 * smallest ICPLLCOwner that supplies the panel and settings the list uses.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharpPro.DeviceSupport;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void OsVersionComesFromTheControlSystemOnceItAnswers()
    {
        // With the setting cleared the console answers nothing, so version() is expected to be ""
        // and atLeast(1, 0, true) to hold.
        Environment.SetEnvironmentVariable(CrestronConsole.OsVersionSetting, null);
        Assert.Equal("", SOLNOTECHomeVersion.version());
        Assert.True(SOLNOTECHomeVersion.atLeast(1, 0, true));

        // The reply becomes "OS Version: 3.5.12"; the checks show major then minor are compared
        // and an equal version counts: 2.9 and 3.5 pass, 3.6 and 4.0 do not.
        Environment.SetEnvironmentVariable(CrestronConsole.OsVersionSetting, "3.5.12");
        Assert.Equal("3.5.12", SOLNOTECHomeVersion.version());
        Assert.True(SOLNOTECHomeVersion.atLeast(2, 9));
        Assert.True(SOLNOTECHomeVersion.atLeast(3, 5));
        Assert.False(SOLNOTECHomeVersion.atLeast(3, 6, true));
        Assert.False(SOLNOTECHomeVersion.atLeast(4, 0));
    }

    class Owner : ICPLLCOwner
    {
        public BasicTriList panel { get; } = new BasicTriList();
        public CPLLCSettings settings { get; } = new CPLLCSettings();
    }

    [Fact]
    public void InterlockedListKeepsOneOptionActive()
    {
        var owner = new Owner();
        // Joins from 100 onward hold one slot each: after HEAT then COOL, 100 reads OFF, 102 COOL
        // and 103 is empty beyond the three buttons, and only 102's bool is true, so selecting
        // COOL cleared HEAT.
        var list = new CPLLCSDKDeviceListInterlock(owner, new SOLNOTECListButtonsDevice { Name = "Hall", buttons = { "OFF", "HEAT", "COOL" } }, "Mode", 4);
        list.setMode("HEAT");
        list.setMode("COOL");
        Assert.Equal("COOL", list.Current);
        Assert.Equal(("OFF", "COOL", ""), (owner.panel.StringInput[100].StringValue, owner.panel.StringInput[102].StringValue, owner.panel.StringInput[103].StringValue));
        Assert.Equal((false, false, true, false), (owner.panel.BooleanInput[100].BoolValue, owner.panel.BooleanInput[101].BoolValue, owner.panel.BooleanInput[102].BoolValue, owner.panel.BooleanInput[103].BoolValue));

        // A mode that is not among the buttons clears Current to "" and drops COOL's bool too.
        list.setMode("AUTO");
        Assert.Equal("", list.Current);
        Assert.False(owner.panel.BooleanInput[102].BoolValue);
    }
}
