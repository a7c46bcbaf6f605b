/*
 * The driver that the host starts. It polls the EcoNet cloud for the device documents, creates a
 * RheemWaterHeater (a document with applianceId) or a RheemThermostat (one with Key.DSN) for each
 * new ID and hands every later document to it, and sends the devices' writes to the cloud as POSTs
 * whose replies they merge. The host hears of new and changed devices and of alerts through the
 * public actions. The debug switch decides whether the driver's and the devices' onConsole lines
 * reach the console. The static helpers read and merge the cloud's documents for both device kinds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLNOTEC.License;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    public class SOLNOTECRheemEcoNet : IDisposable
    {
        private const int pollSeconds = 15;

        public Action<object> onNewDevice;
        public Action<object> onDeviceChanged;
        public Action<RheemWaterHeater, string> onAlert;
        /// <summary>Set by the debug switch: its Log while debug is on, else null.</summary>
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        public readonly ConcurrentDictionary<string, RheemThermostat> thermostats = new ConcurrentDictionary<string, RheemThermostat>();
        public readonly ConcurrentDictionary<string, RheemWaterHeater> waterHeaters = new ConcurrentDictionary<string, RheemWaterHeater>();

        private readonly HttpClient _http;
        private readonly SOLNOTECDebugSwitch _debug;
        private readonly SOLNOTECPolling _polling = new SOLNOTECPolling();
        private readonly object _pollLock = new object();
        private readonly object _writeLock = new object();
        /// <summary>The water heaters' writes, chained so that one is sent at a time, in order.</summary>
        private Task _writes = Task.CompletedTask;

        /// <param name="baseAddress">The cloud's base address, such as http://127.0.0.1:8080/.</param>
        public SOLNOTECRheemEcoNet(string baseAddress)
        {
            _http = new HttpClient { BaseAddress = new Uri(baseAddress), Timeout = TimeSpan.FromSeconds(10) };
            _debug = new SOLNOTECDebugSwitch(typeof(SOLNOTECRheemEcoNet).Assembly, "SOLNOTECRheemEcoNet", false);
        }

        /// <summary>Starts the debug switch, polls at once and then every pollSeconds.</summary>
        public void Start()
        {
            _debug.onException = exception;
            _debug.onChanged = debugChanged;
            _debug.Start();
            Poll();
            _polling.onException = exception;
            _polling.onTimedout = Poll;
            _polling.Start(pollSeconds);
        }

        public void Dispose()
        {
            _polling.Dispose();
            _debug.Dispose();
        }

        private void debugChanged(bool on)
        {
            onConsole = on ? _debug.Log : (Action<string>)null;
            foreach (RheemThermostat thermostat in thermostats.Values)
                thermostat.onConsole = onConsole;
            foreach (RheemWaterHeater heater in waterHeaters.Values)
                heater.onConsole = onConsole;
        }

        private void exception(string where, Exception e)
        {
            onConsole?.Invoke(where + ": " + e.Message);
            onException?.Invoke(where, e);
        }

        /// <summary>
        /// Reads every document; a poll that fails marks every device unavailable, and the next
        /// good one brings them back.
        /// </summary>
        public void Poll()
        {
            onConsole?.Invoke("SOLNOTECRheemEcoNet.Poll()");
            lock (_pollLock)
            {
                JArray documents;
                try
                {
                    documents = JArray.Parse(send(new HttpRequestMessage(HttpMethod.Get, "devices")));
                }
                catch (Exception e)
                {
                    onConsole?.Invoke("SOLNOTECRheemEcoNet.Poll failed: " + e.Message);
                    setOffline();
                    return;
                }
                foreach (JObject document in documents.OfType<JObject>())
                    receive(document);
            }
        }

        private void receive(JObject document)
        {
            if (document["applianceId"] != null)
            {
                string id = stripQuotes(document["applianceId"]);
                if (waterHeaters.TryGetValue(id, out RheemWaterHeater heater))
                {
                    if (heater.processApplianceData(document))
                        onDeviceChanged?.Invoke(heater);
                }
                else
                {
                    heater = new RheemWaterHeater(this, document) { onConsole = onConsole };
                    waterHeaters[id] = heater;
                    onNewDevice?.Invoke(heater);
                }
                alert(heater);
            }
            else if (document[Key.DSN] != null)
            {
                string id = Json2String(document[Key.DSN]);
                if (thermostats.TryGetValue(id, out RheemThermostat thermostat))
                {
                    if (thermostat.Replace(document))
                        onDeviceChanged?.Invoke(thermostat);
                }
                else
                {
                    thermostat = new RheemThermostat(this, document) { onConsole = onConsole };
                    thermostats[id] = thermostat;
                    onNewDevice?.Invoke(thermostat);
                }
            }
        }

        private void setOffline()
        {
            foreach (RheemThermostat thermostat in thermostats.Values.Where(t => t.isAvailable))
            {
                thermostat.SetUnavailable();
                onDeviceChanged?.Invoke(thermostat);
            }
            foreach (RheemWaterHeater heater in waterHeaters.Values.Where(h => h.isAvailable))
            {
                heater.setOfflineStatus();
                onDeviceChanged?.Invoke(heater);
            }
        }

        private void alert(RheemWaterHeater heater)
        {
            string pending = heater.takePendingPatch();
            if (pending.Length > 0)
                onAlert?.Invoke(heater, pending);
        }

        /// <summary>Writes a thermostat's fields and merges the cloud's reply into it.</summary>
        internal void SendControlCommands(string name, string id, JObject json)
        {
            JObject reply = post(name, id, json);
            if (reply != null && thermostats.TryGetValue(id, out RheemThermostat thermostat) && thermostat.Update(reply))
                onDeviceChanged?.Invoke(thermostat);
        }

        /// <summary>Queues a water heater's write; its reply is merged when it comes.</summary>
        internal void queueWrite(string name, string id, JObject json)
        {
            lock (_writeLock)
                _writes = _writes.ContinueWith(_ => write(name, id, json));
        }

        private void write(string name, string id, JObject json)
        {
            JObject reply = post(name, id, json);
            if (reply == null || !waterHeaters.TryGetValue(id, out RheemWaterHeater heater))
                return;
            if (heater.processData(reply))
                onDeviceChanged?.Invoke(heater);
            alert(heater);
        }

        /// <summary>POSTs the fields to the device; the reply, or null when the write failed.</summary>
        private JObject post(string name, string id, JObject json)
        {
            onConsole?.Invoke("SOLNOTECRheemEcoNet.post " + name + " " + id + " " + json.ToString(Formatting.None));
            try
            {
                return JObject.Parse(send(new HttpRequestMessage(HttpMethod.Post, "devices/" + Uri.EscapeDataString(id))
                {
                    Content = new StringContent(json.ToString(Formatting.None), Encoding.UTF8, "application/json")
                }));
            }
            catch (Exception e)
            {
                exception("SOLNOTECRheemEcoNet.post " + name, e);
                return null;
            }
        }

        /// <summary>
        /// Sends the request with blocking I/O, so that no pool thread waits on another; the body
        /// of a success status, else an exception.
        /// </summary>
        private string send(HttpRequestMessage request)
        {
            using (HttpResponseMessage response = _http.Send(request))
            using (var reader = new StreamReader(response.EnsureSuccessStatusCode().Content.ReadAsStream()))
                return reader.ReadToEnd();
        }

        // =================================================================
        // Document helpers
        // =================================================================

        /// <summary>A value's text, "" for null.</summary>
        public static string Json2String(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return string.Empty;
            return token is JValue value ? Convert.ToString(value.Value, CultureInfo.InvariantCulture) : token.ToString(Formatting.None);
        }

        /// <summary>A number, a bool or numeric text as double, else the default.</summary>
        public static double Json2Double(JToken token, double defaultValue)
        {
            switch (token?.Type)
            {
                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>() ? 1 : 0;
                case JTokenType.String:
                    return double.TryParse(token.Value<string>(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : defaultValue;
            }
            return defaultValue;
        }

        /// <summary>The field's value child when it is an object, else the field; null when absent.</summary>
        public static JToken JsonValue(JObject json, string key)
        {
            JToken field = json?[key];
            return field is JObject parts ? parts["value"] : field;
        }

        /// <summary>The field when it is an object, else null.</summary>
        public static JObject JsonObject(JObject json, string key)
        {
            return json?[key] as JObject;
        }

        /// <summary>The strings of the field's raw list, empty when absent.</summary>
        public static List<string> JsonArray2List(JObject json, string key)
        {
            return (JsonObject(json, key)?["list"] as JArray)?.Select(Json2String).ToList() ?? new List<string>();
        }

        /// <summary>A number child of the field object, else the default.</summary>
        public static double JsonChildDouble(JObject json, string key, string child, double defaultValue)
        {
            return Json2Double(JsonObject(json, key)?[child], defaultValue);
        }

        /// <summary>Lower case, letters and digits only.</summary>
        public static string NormalizeString(string text)
        {
            return new string((text ?? string.Empty).ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
        }

        public static string CleanString(string text)
        {
            return (text ?? string.Empty).Trim();
        }

        /// <summary>Merges source into target key by key; values and arrays are replaced.</summary>
        public static void DeepMerge(JObject target, JObject source)
        {
            target.Merge(source, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        }

        public static string stripQuotes(JToken token) { return stripQuotes(Json2String(token)); }

        /// <summary>Trimmed text without surrounding double quotes.</summary>
        public static string stripQuotes(string text) { return CleanString(CleanString(text).Trim('"')); }

        public static double num(JToken token, double defaultValue) { return Json2Double(token, defaultValue); }

        public static double num(JObject json, string key, string child, double defaultValue) { return JsonChildDouble(json, key, child, defaultValue); }

        public static JToken part(JObject json, string key) { return JsonValue(json, key); }

        public static JObject lastPart(JObject json, string key) { return JsonObject(json, key); }

        public static List<string> stringList(JObject json, string key) { return JsonArray2List(json, key); }

        public static string lowerStripped(string text) { return NormalizeString(text); }

        public static void merge(JObject target, JObject source) { DeepMerge(target, source); }
    }
}
