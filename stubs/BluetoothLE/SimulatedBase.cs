// Stand-in for the weighing base itself (not a plugin API): a SimulatedPeripheral that answers as the production base
// does. It advertises the base's service, offers its characteristics, streams the weight on it as big-endian int32
// samples at 20 a second once the app turns the gauge on, reports tags (20-byte packets, status STATUS_OK), the
// battery and the device information. The player and the tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class SimulatedBase : SimulatedPeripheral
{
    const string Base = "-BB29-9F50-41A8-FBB751D32430";
    static string Full(string shortId) { return "6FA4" + shortId + Base; }

    /// <summary>Samples a second while the gauge is on.</summary>
    public float SampleRate = 20f;
    /// <summary>What lies on the base now, in the same raw units as the tags' weights.</summary>
    public int Weight;
    public bool GaugeOn { get; private set; }
    public int BatteryPercent = 80;

    float lastSample = -1;
    readonly Dictionary<int, ulong> uids = new Dictionary<int, ulong>();

    public SimulatedBase() { Name = "Base"; }

    public override string[] AdvertisedServices { get { return new[] { Full("0000") }; } }

    public override IEnumerable<KeyValuePair<string, string>> Characteristics
    {
        get
        {
            foreach (var pair in new[] { "0100:0101", "0100:0102", "0200:0201", "0200:0202", "0200:0203", "0200:0204", "FF00:FF01", "FF00:FF02" })
                yield return new KeyValuePair<string, string>(Full(pair.Substring(0, 4)), Full(pair.Substring(5)));
            foreach (var info in new[] { "2A29", "2A24", "2A25", "2A27", "2A26", "2A28" })
                yield return new KeyValuePair<string, string>("180A", info);
        }
    }

    public override void OnDisconnected() { GaugeOn = false; }

    public override byte[] Read(string service, string characteristic)
    {
        switch (characteristic.ToUpperInvariant())
        {
            case "2A29": return Encoding.UTF8.GetBytes("Simulated");
            case "2A24": return Encoding.UTF8.GetBytes("Base");
            case "2A25": return Encoding.UTF8.GetBytes(Id.Substring(0, 8));
            case "2A27": return Encoding.UTF8.GetBytes("1");
            case "2A26": return Encoding.UTF8.GetBytes("1.0");
            case "2A28": return Encoding.UTF8.GetBytes("1.0");
            default: return new byte[0];
        }
    }

    public override void Write(string service, string characteristic, byte[] data, bool withResponse)
    {
        if (string.Equals(characteristic, Full("0102"), StringComparison.OrdinalIgnoreCase) && data.Length > 0)
        {
            GaugeOn = data[0] != 0;
            lastSample = Time.realtimeSinceStartup;
        }
    }

    public override void OnSubscribed(string service, string characteristic)
    {
        if (string.Equals(characteristic, Full("FF01"), StringComparison.OrdinalIgnoreCase)) SendBattery(BatteryPercent);
    }

    /// <summary>One packet each time a sample is due, holding every sample due since the last.</summary>
    public override void Tick()
    {
        if (!Connected || !GaugeOn) return;
        var samples = new List<byte>();
        while (Time.realtimeSinceStartup - lastSample >= 1f / SampleRate)
        {
            lastSample += 1f / SampleRate;
            samples.AddRange(BigEndian(Weight, 4));
        }
        if (samples.Count > 0) Notify(Full("0101"), samples.ToArray());
    }

    /// <summary>A piece's tag is read: category 0, its block id and the weight written on it.</summary>
    public void PresentTag(int blockId, int weight) { SendTag(0, blockId, weight); }

    /// <summary>A card's tag is read: category 1 and the card's id.</summary>
    public void PresentCard(int cardId) { SendTag(1, cardId, 0); }

    public void SendBattery(int percent)
    {
        BatteryPercent = percent;
        Notify(Full("FF01"), new byte[] { 1, (byte)percent });
    }

    void SendTag(byte category, int id, int weight)
    {
        int key = category << 24 | id;
        ulong uid;
        if (!uids.TryGetValue(key, out uid)) uids[key] = uid = 0x04000000000000UL + (ulong)uids.Count + 1;
        var packet = new byte[20];
        BigEndian((long)uid, 7).CopyTo(packet, 0);
        packet[7] = category;
        BigEndian(id, 3).CopyTo(packet, 8);
        BigEndian(weight, 2).CopyTo(packet, 11);
        packet[19] = 0x01;
        Notify(Full("0201"), packet);
    }

    static byte[] BigEndian(long value, int length)
    {
        var bytes = new byte[length];
        for (int i = length - 1; i >= 0; i--, value >>= 8) bytes[i] = (byte)(value & 0xFF);
        return bytes;
    }
}
