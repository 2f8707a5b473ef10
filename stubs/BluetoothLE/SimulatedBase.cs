// Stand-in for the weighing base itself (not a plugin API): a SimulatedPeripheral that answers as the production base
// does. It advertises the base's service, offers its characteristics, streams the weight on it as big-endian int32
// samples at 20 a second once the app turns the gauge on, reports tags (20-byte packets, status STATUS_OK), the
// battery (a very low level as its own report) and the device information. It writes the tag data it is sent (0202,
// armed by 0203) onto the next tag presented, confirms on 0204 and from then on reports that tag with its read-write
// flag; asked to start a firmware update (DFU control point, 0x01) it restarts into its bootloader
// (SimulatedBootloader) and comes back with the new firmware. The player and the tests drive it.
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
    /// <summary>At or below this level the base reports its battery as very low.</summary>
    public int VeryLowBatteryPercent = 5;
    public string FirmwareRevision = "1.0";

    float lastSample = -1;
    readonly Dictionary<int, ulong> uids = new Dictionary<int, ulong>();
    /// <summary>The weights written on tags in DIY mode, by uid; the data to write and whether writing is armed.</summary>
    readonly Dictionary<ulong, int> written = new Dictionary<ulong, int>();
    byte[] tagToWrite;
    byte writeControl;

    internal static string DfuService = "00001530-1212-efde-1523-785feabcd123";
    internal static string DfuChar(string n) { return "0000153" + n + "-1212-efde-1523-785feabcd123"; }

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
            foreach (var dfu in new[] { "1", "2", "4" })
                yield return new KeyValuePair<string, string>(DfuService, DfuChar(dfu));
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
            case "2A26": return Encoding.UTF8.GetBytes(FirmwareRevision);
            case "2A28": return Encoding.UTF8.GetBytes("1.0");
            default: return Same(characteristic, DfuChar("4")) ? new byte[] { 1, 0 } : new byte[0];
        }
    }

    public override void Write(string service, string characteristic, byte[] data, bool withResponse)
    {
        if (data.Length == 0) return;
        if (Same(characteristic, Full("0102")))
        {
            GaugeOn = data[0] != 0;
            lastSample = Time.realtimeSinceStartup;
        }
        else if (Same(characteristic, Full("0202"))) tagToWrite = data;
        else if (Same(characteristic, Full("0203"))) writeControl = data[0];
        // the application asked to start a firmware update: it restarts into its bootloader
        else if (Same(characteristic, DfuChar("1")) && data[0] == 0x01) new SimulatedBootloader(this).Start();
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

    /// <summary>A piece's tag is read: category 0, its block id and the weight written on it (a tag written in DIY mode
    /// carries the weight it was written with).</summary>
    public void PresentTag(int blockId, int weight) { SendTag(0, blockId, weight); }

    /// <summary>A card's tag is read: category 1 and the card's id.</summary>
    public void PresentCard(int cardId) { SendTag(1, cardId, 0); }

    /// <summary>The battery level (type 1), or the very-low report (type 4) at or below VeryLowBatteryPercent.</summary>
    public void SendBattery(int percent)
    {
        BatteryPercent = percent;
        Notify(Full("FF01"), new byte[] { (byte)(percent <= VeryLowBatteryPercent ? 4 : 1), (byte)percent });
    }

    /// <summary>The base out of range (its link drops) or back.</summary>
    public void SetInRange(bool inRange) { BluetoothLEHardwareInterface.SetInRange(this, inRange); }

    void SendTag(byte category, int id, int weight)
    {
        int key = category << 24 | id;
        ulong uid;
        if (!uids.TryGetValue(key, out uid)) uids[key] = uid = 0x04000000000000UL + (ulong)uids.Count + 1;
        if (category == 0 && writeControl != 0 && tagToWrite != null && tagToWrite.Length >= 7)
        {
            WriteTag(uid);
            return;
        }
        bool wasWritten = written.TryGetValue(uid, out int writtenWeight);
        var packet = new byte[20];
        BigEndian((long)uid, 7).CopyTo(packet, 0);
        packet[7] = category;
        BigEndian(id, 3).CopyTo(packet, 8);
        BigEndian(wasWritten ? writtenWeight : weight, 2).CopyTo(packet, 11);
        packet[13] = (byte)(wasWritten ? 1 : 0);
        packet[19] = 0x01;
        Notify(Full("0201"), packet);
    }

    /// <summary>Writes the armed tag data (block id u32, weight u16, read-write flag) onto the tag and confirms it on 0204;
    /// from then on that block id is this tag.</summary>
    void WriteTag(ulong uid)
    {
        int id = (tagToWrite[0] << 24) | (tagToWrite[1] << 16) | (tagToWrite[2] << 8) | tagToWrite[3];
        uids[id] = uid;
        if (tagToWrite[6] != 0) written[uid] = tagToWrite[4] << 8 | tagToWrite[5];
        var packet = new byte[20];
        BigEndian((long)uid, 7).CopyTo(packet, 0);
        Array.Copy(tagToWrite, 0, packet, 7, 6);
        packet[13] = tagToWrite[6];
        packet[19] = 0x01;
        if (writeControl == 1) { writeControl = 0; tagToWrite = null; }
        Notify(Full("0204"), packet);
    }

    static byte[] BigEndian(long value, int length)
    {
        var bytes = new byte[length];
        for (int i = length - 1; i >= 0; i--, value >>= 8) bytes[i] = (byte)(value & 0xFF);
        return bytes;
    }
}
