// The cloud stand-in with the sample documents on a free loopback port, and a started driver whose
// host actions are recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using SOLNOTEC.Devices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each instance owns one cloud server and one started driver, so tests share no state; with
/// parallel runs off, the console and environment changes in tests cannot collide.
/// </summary>
sealed class Rig : IDisposable
{
    /// <summary>
    /// The same JArray is handed to EcoNetCloud, which keeps it as its store, so editing it through
    /// Doc changes what the next Poll receives.
    /// </summary>
    public readonly JArray documents = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "devices.json")));
    public readonly int port;
    public EcoNetCloud cloud;
    public readonly SOLNOTECRheemEcoNet driver;
    public readonly List<object> added = new List<object>(), changed = new List<object>();
    public readonly List<string> alerts = new List<string>(), errors = new List<string>();

    public Rig()
    {
        // Binding port 0 lets the system pick a free loopback port; the listener is stopped at
        // once so the server can bind that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        cloud = new EcoNetCloud(documents, port);
        driver = new SOLNOTECRheemEcoNet("http://127.0.0.1:" + port + "/");
        driver.onNewDevice = added.Add;
        driver.onDeviceChanged = device => { lock (changed) changed.Add(device); };
        // Each alert is kept as heater ID and alert joined by a colon, for example "W201:Alert";
        // errors keep only the place name, not the exception.
        driver.onAlert = (heater, alert) => alerts.Add(heater.ID + ":" + alert);
        driver.onException = (where, e) => errors.Add(where);
        driver.Start();
    }

    public RheemThermostat T(string id) { return driver.thermostats[id]; }

    public RheemWaterHeater W(string id) { return driver.waterHeaters[id]; }

    /// <summary>The document as the cloud stores it.</summary>
    public JObject Doc(string id) { return documents.OfType<JObject>().First(d => (string)(d["dsn"] ?? d["applianceId"]) == id); }

    /// <summary>
    /// Checks up to 500 times, 20 ms apart (about 10 s), returning early once true; the final
    /// assertion makes a timeout fail the test.
    /// </summary>
    public static void Wait(Func<bool> condition)
    {
        for (int i = 0; i < 500 && !condition(); i++)
            Thread.Sleep(20);
        Assert.True(condition());
    }

    public void Dispose()
    {
        // The driver is disposed before the server it polls.
        driver.Dispose();
        cloud.Dispose();
    }
}
