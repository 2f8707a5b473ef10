// Stand-in for the Bluetooth LE plugin (BluetoothLEHardwareInterface and its receiver BluetoothDeviceScript).
// Instead of a radio it talks to the SimulatedPeripheral objects that are "in range" (Peripherals): it scans their
// advertising, connects, lists their services and characteristics, reads, writes and subscribes. As on a phone, every
// callback arrives later on the frame loop (BluetoothDeviceScript.Update), never inside the call that asked for it; a
// connect to a device out of range waits until it is back, and the host's Bluetooth switched off or on is reported to
// the callbacks given to Initialize, as the plugin reports a change of state.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BluetoothDeviceScript : MonoBehaviour
{
    public List<string> DiscoveredDeviceList = new List<string>();
    internal readonly Queue<Action> pending = new Queue<Action>();

    void Update()
    {
        BluetoothLEHardwareInterface.Tick();
        int n = pending.Count;
        for (int i = 0; i < n && pending.Count > 0; i++)
        {
            var a = pending.Dequeue();
            try { a(); }
            catch (Exception ex) { Debug.LogException(ex); }
        }
    }
}

/// <summary>A device in radio range of the stand-in plugin; the simulated base derives from it.</summary>
public abstract class SimulatedPeripheral
{
    public string Id = Guid.NewGuid().ToString().ToUpperInvariant();
    public string Name = "peripheral";
    public int Rssi = -60;
    public bool Advertising = true;
    public abstract string[] AdvertisedServices { get; }
    /// <summary>(service, characteristic) pairs, full UUIDs, in discovery order.</summary>
    public abstract IEnumerable<KeyValuePair<string, string>> Characteristics { get; }
    public virtual byte[] AdvertisingData { get { return new byte[] { 0x02, 0x01, 0x06 }; } }
    public bool Connected { get; internal set; }
    internal readonly HashSet<string> subscribed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public virtual void OnConnected() { }
    public virtual void OnDisconnected() { }
    public virtual byte[] Read(string service, string characteristic) { return new byte[0]; }
    public virtual void Write(string service, string characteristic, byte[] data, bool withResponse) { }
    public virtual void OnSubscribed(string service, string characteristic) { }
    /// <summary>Called once a frame, for what the device does over time (a stream of readings).</summary>
    public virtual void Tick() { }

    /// <summary>Ids and UUIDs compare without regard to case.</summary>
    internal static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
    public bool IsSubscribed(string characteristic) { return subscribed.Contains(characteristic); }
    /// <summary>Sends a notification to the app if it subscribed to that characteristic.</summary>
    protected void Notify(string characteristic, byte[] data) { if (Connected && IsSubscribed(characteristic)) BluetoothLEHardwareInterface.Deliver(this, characteristic, data); }
    /// <summary>The device drops the connection (power off, reset, out of range).</summary>
    protected void DropConnection() { BluetoothLEHardwareInterface.Dropped(this); }
}

public static class BluetoothLEHardwareInterface
{
    /// <summary>The devices in range.</summary>
    public static readonly List<SimulatedPeripheral> Peripherals = new List<SimulatedPeripheral>();
    /// <summary>Whether the host's Bluetooth is on; when off, Initialize reports "Bluetooth LE Powered Off".</summary>
    public static bool PoweredOn { get; private set; } = true;

    static BluetoothDeviceScript script;
    static bool initialized;
    static string[] scanFilter;
    static Action<string, string> scanFound;
    static Action<string, string, int, byte[]> scanAdvertising;
    static bool scanning;
    static float lastAdvertisingReport = -1;
    /// <summary>Each connect's own disconnect callback is kept: a second connect to a linked device adds its own.</summary>
    class Link { public SimulatedPeripheral device; public readonly List<Action<string>> disconnects = new List<Action<string>>(); public Dictionary<string, Action<string, byte[]>> listeners = new Dictionary<string, Action<string, byte[]>>(StringComparer.OrdinalIgnoreCase); }
    static readonly List<Link> links = new List<Link>();
    /// <summary>Connects waiting for their device to come into range, by its id.</summary>
    static readonly Dictionary<string, Action> waiting = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
    static Action reportInitialized;
    static Action<string> reportError;

    static void Later(Action a) { if (a != null && script) script.pending.Enqueue(a); }
    static SimulatedPeripheral Find(string id) { return Peripherals.FirstOrDefault(p => SimulatedPeripheral.Same(p.Id, id)); }
    static Link LinkOf(string id) { return links.FirstOrDefault(l => SimulatedPeripheral.Same(l.device.Id, id)); }

    public static BluetoothDeviceScript Initialize(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction)
    {
        if (!script)
        {
            var go = new GameObject("BluetoothLEReceiver");
            UnityEngine.Object.DontDestroyOnLoad(go);
            script = go.AddComponent<BluetoothDeviceScript>();
        }
        reportInitialized = action;
        reportError = errorAction;
        if (!PoweredOn) { Later(() => errorAction?.Invoke("Bluetooth LE Powered Off")); return script; }
        initialized = true;
        Later(action);
        return script;
    }

    public static void DeInitialize(Action action)
    {
        StopScan();
        foreach (var l in links.ToList()) Disconnect(l, false);
        waiting.Clear();
        initialized = false;
        reportInitialized = null;
        reportError = null;
        Later(action);
    }

    /// <summary>The host's Bluetooth switched on or off: off drops every link; either is reported to Initialize's callbacks.</summary>
    public static void SetPoweredOn(bool on)
    {
        if (on == PoweredOn) return;
        PoweredOn = on;
        if (on)
        {
            if (reportInitialized == null) return;
            initialized = true;
            Later(reportInitialized);
            return;
        }
        StopScan();
        foreach (var l in links.ToList()) Disconnect(l, true);
        waiting.Clear();
        initialized = false;
        var error = reportError;
        Later(() => error?.Invoke("Bluetooth LE Powered Off"));
    }

    /// <summary>A device leaves radio range (dropping its link) or comes back.</summary>
    public static void SetInRange(SimulatedPeripheral device, bool inRange)
    {
        if (!inRange) { Dropped(device); Peripherals.Remove(device); }
        else if (!Peripherals.Contains(device)) Peripherals.Add(device);
    }

    public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action, Action<string, string, int, byte[]> actionAdvertisingInfo = null, bool rssiOnly = false)
    {
        if (!initialized) return;
        scanFilter = serviceUUIDs;
        scanFound = action;
        scanAdvertising = actionAdvertisingInfo;
        scanning = true;
        lastAdvertisingReport = -1;
        if (script) script.DiscoveredDeviceList.Clear();
    }

    public static void StopScan() { scanning = false; scanFound = null; scanAdvertising = null; }

    /// <summary>Each frame: the devices tick; while scanning, devices in range that advertise a wanted service are reported (found once, advertising every 0.1 s).</summary>
    internal static void Tick()
    {
        foreach (var p in Peripherals.ToList()) p.Tick();
        foreach (var w in waiting.ToList())
            if (Find(w.Key) != null) { waiting.Remove(w.Key); w.Value(); }
        if (!scanning) return;
        bool report = Time.realtimeSinceStartup - lastAdvertisingReport >= 0.1f;
        if (report) lastAdvertisingReport = Time.realtimeSinceStartup;
        foreach (var p in Peripherals.ToList())
        {
            if (!p.Advertising || p.Connected) continue;
            if (scanFilter != null && scanFilter.Length > 0 && !p.AdvertisedServices.Any(s => scanFilter.Any(f => SimulatedPeripheral.Same(f, s)))) continue;
            var found = scanFound; var adv = scanAdvertising;
            if (!script.DiscoveredDeviceList.Contains(p.Id))
            {
                script.DiscoveredDeviceList.Add(p.Id);
                if (found != null) Later(() => found(p.Id, p.Name));
            }
            if (adv != null && report) { int rssi = p.Rssi; var data = p.AdvertisingData; Later(() => adv(p.Id, p.Name, rssi, data)); }
        }
    }

    public static void ConnectToPeripheral(string name, Action<string> connectAction, Action<string, string> serviceAction, Action<string, string, string> characteristicAction, Action<string> disconnectAction = null)
    {
        var p = Find(name);
        if (!initialized) return;
        if (p == null) { waiting[name] = () => ConnectToPeripheral(name, connectAction, serviceAction, characteristicAction, disconnectAction); return; }
        var link = LinkOf(p.Id) ?? new Link { device = p };
        if (disconnectAction != null && !link.disconnects.Contains(disconnectAction)) link.disconnects.Add(disconnectAction);
        if (!links.Contains(link)) links.Add(link);
        Later(() =>
        {
            if (!links.Contains(link)) return;
            p.Connected = true;
            p.OnConnected();
            connectAction?.Invoke(p.Id);
            var pairs = p.Characteristics.ToList();
            foreach (var service in pairs.Select(c => c.Key).Distinct(StringComparer.OrdinalIgnoreCase))
                if (serviceAction != null) { var s = service; Later(() => serviceAction(p.Id, s)); }
            foreach (var pair in pairs)
                if (characteristicAction != null) { var c = pair; Later(() => characteristicAction(p.Id, c.Key, c.Value)); }
        });
    }

    public static void DisconnectPeripheral(string name, Action<string> action)
    {
        var link = name == null ? null : LinkOf(name);
        if (name != null) waiting.Remove(name);
        if (link != null) { Disconnect(link, true); }
        if (action != null) Later(() => action(name));
    }

    static void Disconnect(Link link, bool notify)
    {
        links.Remove(link);
        link.device.Connected = false;
        link.device.subscribed.Clear();
        link.device.OnDisconnected();
        var id = link.device.Id;
        if (notify) foreach (var d in link.disconnects.ToList()) Later(() => d(id));
    }

    internal static void Dropped(SimulatedPeripheral p) { var link = LinkOf(p.Id); if (link != null) Disconnect(link, true); }

    public static void ReadCharacteristic(string name, string service, string characteristic, Action<string, byte[]> action)
    {
        var link = LinkOf(name);
        if (link == null) return;
        Later(() => { if (links.Contains(link)) action?.Invoke(characteristic, link.device.Read(service, characteristic)); });
    }

    public static void WriteCharacteristic(string busDevice, string serviceUUID, string characteristicUUID, byte[] data, int length, bool withResponse, Action<string> action)
    {
        var link = LinkOf(busDevice);
        if (link == null) return;
        var copy = data.Take(length).ToArray();
        Later(() =>
        {
            if (!links.Contains(link)) return;
            link.device.Write(serviceUUID, characteristicUUID, copy, withResponse);
            action?.Invoke(characteristicUUID);
        });
    }

    public static void SubscribeCharacteristic(string name, string service, string characteristic, Action<string> notificationAction, Action<string, byte[]> action)
    {
        var link = LinkOf(name);
        if (link == null) return;
        Later(() =>
        {
            if (!links.Contains(link)) return;
            link.listeners[characteristic] = action;
            link.device.subscribed.Add(characteristic);
            notificationAction?.Invoke(characteristic);
            link.device.OnSubscribed(service, characteristic);
        });
    }

    public static void UnSubscribeCharacteristic(string name, string service, string characteristic, Action<string> action)
    {
        var link = LinkOf(name);
        if (link == null) return;
        link.listeners.Remove(characteristic);
        link.device.subscribed.Remove(characteristic);
        Later(() => action?.Invoke(characteristic));
    }

    internal static void Deliver(SimulatedPeripheral p, string characteristic, byte[] data)
    {
        var link = LinkOf(p.Id);
        Action<string, byte[]> listener;
        if (link == null || !link.listeners.TryGetValue(characteristic, out listener) || listener == null) return;
        var copy = (byte[])data.Clone();
        Later(() => { if (links.Contains(link)) listener(characteristic, copy); });
    }

    /// <summary>Forgets the links and the scan: a fresh plugin for a fresh player (Engine.Reset).</summary>
    public static void Reset() { links.Clear(); waiting.Clear(); StopScan(); initialized = false; script = null; reportInitialized = null; reportError = null; PoweredOn = true; }

    public static void OpenSettings() { Debug.Log("[Bluetooth] OpenSettings"); }
    public static bool GuidedAccessEnabled() { return false; }
}
