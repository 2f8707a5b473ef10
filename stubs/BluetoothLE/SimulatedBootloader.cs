// Stand-in for the weighing base's bootloader (not a plugin API): what the base restarts into when the app asks it to
// start a firmware update. It advertises the legacy DFU service under the name "BoB_DFU" and checks what it receives:
// start (0x01) with the image size on the packet characteristic, the init packet (0x02; 14 bytes or more, its last
// two the image's CRC-16), receipts every N packets (0x08), the image (0x03, completed once the announced size has
// arrived), validation (0x04: the size and the CRC must match) and activation (0x05), after which the base comes back
// with the init packet's application version as its firmware revision. Replies are [0x10, opcode, status].
using System;
using System.Collections.Generic;
using System.Linq;

public class SimulatedBootloader : SimulatedPeripheral
{
    const byte Response = 0x10, Receipt = 0x11, Success = 1, InvalidState = 2, OperationFailed = 6;
    readonly SimulatedBase application;
    enum Receiving { Nothing, Size, InitPacket, Image }
    Receiving receiving;
    readonly List<byte> initPacket = new List<byte>(), image = new List<byte>();
    uint announcedSize;
    int packetsPerReceipt, packetsSinceReceipt;

    public SimulatedBootloader(SimulatedBase application)
    {
        this.application = application;
        Name = "BoB_DFU";
    }

    public override string[] AdvertisedServices { get { return new[] { SimulatedBase.DfuService }; } }

    public override IEnumerable<KeyValuePair<string, string>> Characteristics
    {
        get { return new[] { "1", "2", "4" }.Select(c => new KeyValuePair<string, string>(SimulatedBase.DfuService, SimulatedBase.DfuChar(c))); }
    }

    /// <summary>The base drops its link and leaves; the bootloader advertises in its place.</summary>
    public void Start()
    {
        application.SetInRange(false);
        BluetoothLEHardwareInterface.SetInRange(this, true);
    }

    public override byte[] Read(string service, string characteristic)
    {
        return Same(characteristic, SimulatedBase.DfuChar("4")) ? new byte[] { 8, 0 } : new byte[0];
    }

    public override void Write(string service, string characteristic, byte[] data, bool withResponse)
    {
        if (Same(characteristic, SimulatedBase.DfuChar("2"))) { Packet(data); return; }
        if (!Same(characteristic, SimulatedBase.DfuChar("1")) || data.Length == 0) return;
        switch (data[0])
        {
            case 0x01: receiving = Receiving.Size; break;
            case 0x02:
                if (data.Length > 1 && data[1] == 0) { initPacket.Clear(); receiving = Receiving.InitPacket; }
                else Reply(0x02, initPacket.Count >= 14 ? Success : OperationFailed);
                break;
            case 0x08: packetsPerReceipt = data.Length > 2 ? data[1] | data[2] << 8 : 0; break;
            case 0x03: image.Clear(); packetsSinceReceipt = 0; receiving = Receiving.Image; break;
            case 0x04:
                bool valid = image.Count == announcedSize && initPacket.Count >= 14 && Crc16(image) == (initPacket[initPacket.Count - 2] | initPacket[initPacket.Count - 1] << 8);
                UnityEngine.Debug.Log("[base] firmware image of " + image.Count + " bytes " + (valid ? "validated" : "invalid"));
                Reply(0x04, valid ? Success : OperationFailed);
                break;
            case 0x05: Activate(); break;
            default: Reply(data[0], InvalidState); break;
        }
    }

    void Packet(byte[] data)
    {
        switch (receiving)
        {
            case Receiving.Size:
                announcedSize = data.Length >= 12 ? BitConverter.ToUInt32(data, 8) : 0;
                receiving = Receiving.Nothing;
                Reply(0x01, Success);
                break;
            case Receiving.InitPacket: initPacket.AddRange(data); break;
            case Receiving.Image:
                image.AddRange(data);
                if (packetsPerReceipt > 0 && ++packetsSinceReceipt == packetsPerReceipt)
                {
                    packetsSinceReceipt = 0;
                    Notify(SimulatedBase.DfuChar("1"), new[] { Receipt }.Concat(BitConverter.GetBytes((uint)image.Count)).ToArray());
                }
                if (image.Count >= announcedSize)
                {
                    receiving = Receiving.Nothing;
                    Reply(0x03, image.Count == announcedSize ? Success : OperationFailed);
                }
                break;
        }
    }

    /// <summary>Restarts into the new image: the bootloader leaves and the base comes back with its version.</summary>
    void Activate()
    {
        application.FirmwareRevision = BitConverter.ToUInt32(initPacket.ToArray(), 4) + ".0";
        UnityEngine.Debug.Log("[base] restarting with firmware " + application.FirmwareRevision);
        BluetoothLEHardwareInterface.SetInRange(this, false);
        application.SetInRange(true);
    }

    void Reply(byte opcode, byte status) { Notify(SimulatedBase.DfuChar("1"), new[] { Response, opcode, status }); }

    /// <summary>CRC-16/CCITT (start 0xFFFF, polynomial 0x1021), as the init packet carries it.</summary>
    internal static int Crc16(IEnumerable<byte> bytes)
    {
        int crc = 0xFFFF;
        foreach (var b in bytes)
        {
            crc ^= b << 8;
            for (int i = 0; i < 8; i++) crc = (crc & 0x8000) != 0 ? (crc << 1 ^ 0x1021) & 0xFFFF : crc << 1 & 0xFFFF;
        }
        return crc;
    }
}
