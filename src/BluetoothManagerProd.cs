/*
 * Connects the game to the production hardware over Bluetooth LE and turns its notifications into
 * game events. Connect initialises the plugin, and on success it scans for peripherals advertising
 * one service, connects, and subscribes to an NFC tag characteristic and a weight stream
 * characteristic as the plugin discovers them. Incoming packets are unpacked from big-endian byte
 * layouts into block, card and weight events raised through the base class. Outgoing commands go
 * to the peripheral named in deviceName, which is only set during subscription, so those writes
 * depend on discovery having run first. Short four-character ids are expanded by FullUUID and
 * compared through UUIDIsEqual.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BluetoothManagerProd : BluetoothInterface
{
    byte[] data;
    /// <summary>
    /// Handle returned by plugin initialisation in Connect; DoConnect reads its discovered-device
    /// list only for logging.
    /// </summary>
    internal BluetoothDeviceScript bluetoothDeviceScript;

    /// <summary>
    /// Four-character short ids; FullUUID expands each into the full 128-bit form used for writes,
    /// and UUIDIsEqual expands them before comparing with discovered ids.
    /// </summary>
    private const string systemServiceUUID = "FF00";
    private const string systemSendCharUUID = "FF01";
    private const string systemRecieveCharUUID = "FF02";
    public bool testedConnection = false;
    public string deviceName;
    
    /// <summary>
    /// Scan only reports peripherals that advertise this service.
    /// </summary>
    private string advertisedServiceUUID = "FFFF";
    public string AdvertisedServiceUUID { get { return advertisedServiceUUID; } }
    private string nfcServiceUUID = "0200";
    private string blockPresentedCharUUID = "0201";
    private string writeTagUUID = "0202";
    private string writeTagFlagUUID = "0203";
    private string blockWrittenConfirmationUUID = "0204";
    
    private string weightServiceUUID = "0100";
    private string weightStreamCharUUID = "0101";
    private string weightControlCharUUID = "0102";
    
    
    void ReportError(string error)
    {
        GameManager.DebugLogError("prod BLUETOOTH ERROR: ", error);
    }

    public override void Connect()
    {
        // The success callback starts Scan, so scanning never begins before the plugin is ready;
        // initialisation errors are only logged.
        bluetoothDeviceScript = BluetoothLEHardwareInterface.Initialize(true, false, () => {
        Scan();
    }, 
        (error) => {
            ReportError(error);
        });
    }

    public override void ConnectImmediately()
    {
        // Takes the same path as Connect, initialising and then scanning.
        Connect();
    }
    
    internal void Scan()
    {
        GameManager.DebugLog("BT: scan PROD");
        // Every peripheral reported for the advertised service goes straight to DoConnect, with no
        // filtering on id or name.
        BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(new string[] { advertisedServiceUUID }, (id, name) =>
        {
            DoConnect(id, name);
        }, null);
    }

    internal void DoConnect(string id, string name)
    {
        GameManager.DebugLog("id:", id, " name:", name, " bluetoothDeviceScript.DiscoveredDeviceList[0]:", bluetoothDeviceScript.DiscoveredDeviceList[0]);
        // The connected flag, set in DidConnect, stops later scan results from starting new
        // connections once one has succeeded; results that arrive before the first connection
        // completes still pass this check.
        if (!connected)
        {
            // The plugin calls back once on connection, then once per service and once per
            // characteristic discovered; subscription happens from the characteristic callback.
            BluetoothLEHardwareInterface.ConnectToPeripheral(id, (connectedName) => {
                DidConnect(connectedName);
            }, (addr, service) => {
                FoundService(addr, service);
            }, (addr, service, characteristic) => {
                MaybeSubscribe(addr, service, characteristic);
            });
        }
    }

    private void DidConnect(string name)
    {
        GameManager.DebugLog("BT: connected to ", name);
        connected = true;
        RaiseOnConnected();
    }

    private void FoundService(string name, string service)
    {
        GameManager.DebugLog("BT: found service ", name, " ", service);
    }

    /// <summary>
    /// Runs for each discovered characteristic, and the two checks are independent. Each match
    /// records the peripheral id as deviceName, which every later write targets.
    /// </summary>
    private void MaybeSubscribe(string name, string service, string characteristic)
    {
        GameManager.DebugLog("BT: found characteristic ", characteristic);
        if (UUIDIsEqual(service, nfcServiceUUID) && UUIDIsEqual(characteristic, blockPresentedCharUUID))
        {
            GameManager.DebugLog("BT: subscribing to characteristic. name:", name, " service:", service, " characteristic:", characteristic);
            deviceName = name;
            BluetoothLEHardwareInterface.SubscribeCharacteristic(name, service, characteristic, null, (characteristicUUID, data) => {
                BlockPresentedCallback(characteristicUUID, data);
            });
        }

        if (UUIDIsEqual(service, weightServiceUUID) && UUIDIsEqual(characteristic, weightStreamCharUUID))
        {
            deviceName = name;
            GameManager.DebugLog("BT: subscribing to characteristic. name:" + name + " service:" + service + " characteristic:" + characteristic);
            BluetoothLEHardwareInterface.SubscribeCharacteristic(name, service, characteristic, null, (characteristicUUID, data) => {
                WeightDataCallback(characteristicUUID, data);
            });

            // Called only after deviceName has been set and the stream subscribed, so the write
            // reaches this peripheral and weight notifications already have a handler.
            TurnOnStrainGauge();
        }
    }

    /// <summary>
    /// Decodes a tag packet. Bytes 0–6 hold the uid, 7 the category, 8–10 the block id, 11–12 the
    /// weight, 13–14 the read/write flag and 19 the error code, with multi-byte fields big-endian.
    /// </summary>
    private void BlockPresentedCallback(string characteristic, byte[] data)
    {
        byte[] uidData = new byte[8];
        byte categoryData;
               

        // Only seven uid bytes are copied, so the eighth slot of uidData stays zero.
        for (int i=0; i <7; i++)
        {
            uidData[i] = data[i];
        }
        categoryData = data[7];

        byte[] blockIDData = new byte[4];

        // The three id bytes fill slots 1–3 and slot 0 stays zero, so the 24-bit id reads as a
        // non-negative Int32. For example, bytes 00 01 02 give 258.
        for (int i = 0; i < 3; i++)
        {
            blockIDData[i + 1] = data[i + 8];
        }

        byte[] weightData = new byte[2];
        for (int i = 0; i < 2; i++)
        {
            weightData[i] = data[i + 8 + 3];
        }

        byte[] writeReadData = new byte[2];
        // Without the flag bytes, writeReadData stays all zero and readWrite comes out false.
        if (data.Length > 13)
        {
            for (int i = 0; i < 2; i++)
            {
                writeReadData[i] = data[i + 8 + 3 + 2];
            }
        }

        byte errorCode = 0;
        // Shorter packets report error code 0.
        if (data.Length >= 20)
        {
            errorCode = data[19];
        }
        

        // Flip the endianness of the uid data
        if (BitConverter.IsLittleEndian)
        {
            // Reversal turns the big-endian wire order into the host order that BitConverter
            // expects; on big-endian hosts the bytes are already in order.
            Array.Reverse(uidData);
            Array.Reverse(blockIDData);
            Array.Reverse(weightData);
            Array.Reverse(writeReadData);
        }


        UInt64 uid = System.BitConverter.ToUInt64(uidData, 0);
        BluetoothInterface.TagCategory tagCategory = (TagCategory) categoryData;
        int blockId = System.BitConverter.ToInt32(blockIDData, 0);
        Int16 weight = System.BitConverter.ToInt16(weightData, 0);
        // On little-endian hosts, index 0 now holds the original byte 14, so the flag is bit 0 of
        // the second flag byte. This matches the 00 01 that TagWriteData sends for true.
        bool readWrite = (writeReadData[0] & (1 << 0)) != 0;
        BluetoothInterface.NFCErrorCode nfcErrorCode = (NFCErrorCode) errorCode;

        GameManager.DebugLog(String.Format("{0,10:X}", data));
        GameManager.DebugLog("BT: block presented. cat:", categoryData, "bID:", blockId, " uid:", uid, " weight:", weight, " readWrite:", readWrite);

        // The category picks the event: blocks carry weight and the flag, while cards carry only
        // uid, id and error code. Other categories are logged and dropped.
        switch (tagCategory)
        {
            case TagCategory.Block:
                RaiseOnBlockPresented(uid, blockId, weight, readWrite, nfcErrorCode);
                break;
            case TagCategory.Card:
                RaiseOnCardPresented(uid, blockId, nfcErrorCode);
                break;
            default:
                GameManager.DebugLogError("unrecognized category " + categoryData);
                break;
        }
    }

    /// <summary>
    /// Editor context-menu hook that feeds one sample, 00 00 00 19, which decodes to a single
    /// weight of 25.
    /// </summary>
    [ContextMenu("test weight callback")]
    public void TestWeightDataCallback()
    {
        byte[] b = { 0x00, 0x00, 0x00, 0x19 };
        WeightDataCallback("we don't use this", b);
    }

    /// <summary>
    /// Treats the payload as consecutive 4-byte big-endian signed integers, so 00 00 01 00 gives
    /// 256. Entries equal to Int32.MinValue are skipped, and the event is raised only if at least
    /// one value remains.
    /// </summary>
    private void WeightDataCallback(string characteristic, byte[] data)
    {
        List<int> receivedValues = new List<int>();
        for (int i = 0; i < data.Length; i += 4)
        {
            byte[] weightBytes = new byte[4];

            // extract out the portion of the data we care about as bytes
            for (int j = 0; j < 4; ++j)
            {
                weightBytes[j] = data[i + j];
            }

            // Flip the endianness of the weight data
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(weightBytes);
            }

            int weight = System.BitConverter.ToInt32(weightBytes, 0);
            if (weight != Int32.MinValue)
            {
                receivedValues.Add(weight);
            }
        }

        if (receivedValues.Count > 0)
        {
            RaiseOnNewWeightData(receivedValues);
        }
    }

    public override void Disconnect()
    {
    }

    /// <summary>
    /// Inserts the four-character id into a fixed template, so every service and characteristic
    /// shares one base and differs only in that segment.
    /// </summary>
    private string FullUUID(string uuid)
    {
        return "6fa4" + uuid + "-bb29-9f50-41a8-fbb751d32430"; 
    }

    /// <summary>
    /// Four-character inputs are expanded first, so a short id matches its full form; the
    /// comparison ignores letter case.
    /// </summary>
    private bool UUIDIsEqual(string uuid1, string uuid2)
    {
        if (uuid1.Length == 4)
        {
            uuid1 = FullUUID(uuid1);
        }

        if (uuid2.Length == 4)
        {
            uuid2 = FullUUID(uuid2);
        }

        return (uuid1.ToUpper().CompareTo(uuid2.ToUpper()) == 0);
    }
    
    /// <summary>
    /// Writes 0x01 to the weight control characteristic of the peripheral in deviceName, so it
    /// needs MaybeSubscribe to have set that name.
    /// </summary>
    public override void TurnOnStrainGauge()
    {
        GameManager.DebugLog("BT: turn on strain gauge");
        byte[] weightControlByte = new byte[] { 0x01 };

        BluetoothLEHardwareInterface.WriteCharacteristic(deviceName, FullUUID(weightServiceUUID), FullUUID(weightControlCharUUID), weightControlByte, weightControlByte.Length, true, null);
        GameManager.DebugLog("deviceName:", deviceName, " weightServiceUUID:", FullUUID(weightServiceUUID), " weightControlCharUUID:", FullUUID(weightControlCharUUID), " weightControlByte[0]:", weightControlByte[0], " weightControlByte.Length", weightControlByte.Length);
    }

    public override void TurnOffStrainGauge()
    {
        GameManager.DebugLog("BT: turn off strain gauge");
        // A new byte array is zero-filled, so this sends a single 0x00.
        byte[] weightControlByte = new byte[1];

        BluetoothLEHardwareInterface.WriteCharacteristic(deviceName, FullUUID(weightServiceUUID), FullUUID(weightControlCharUUID), weightControlByte, weightControlByte.Length, true, null);
        GameManager.DebugLog("deviceName:", deviceName, " weightServiceUUID:", FullUUID(weightServiceUUID), " weightControlCharUUID:", FullUUID(weightControlCharUUID), " weightControlByte[0]:", weightControlByte[0], " weightControlByte.Length", weightControlByte.Length);
    }

    public override void Ping()
    {
        GameManager.DebugLogError("BT: Ping doesn't exist for production hardware");
    }
    
    /// <summary>
    /// Clears testedConnection before calling Ping, which here only logs an error.
    /// </summary>
    public void TestConnection()
    {
        testedConnection = false;
        Ping();
    }

    /// <summary>
    /// Sends one command byte to the system service's receive characteristic on the device in
    /// deviceName. The two power-down methods below call it with 0xFE and 0xFF.
    /// </summary>
    public void SetSystem(byte dataType)
    {
        byte[] systemControlByte = new byte[] { dataType };
        BluetoothLEHardwareInterface.WriteCharacteristic(deviceName, FullUUID(systemServiceUUID), FullUUID(systemRecieveCharUUID), systemControlByte, systemControlByte.Length, true, null);
    }

    public override void PowerDownPlatformElegantly()
    {
        SetSystem(0xFE);
    }

    public override void PowerDownPlatformEmergency()
    {
        SetSystem(0xFF);
    }
    
    public override void TagWriteData(uint blockId, ushort weight, bool readWrite = true)
    {
        // 4 byte block ID, 2 byte block Weight, 2 byte readWriteFlag
        byte[] tagData = new byte[20];
        // BitConverter yields host-order bytes; the reversal below makes every field big-endian,
        // which is the order BlockPresentedCallback decodes.
        byte[] blockIDBytes = BitConverter.GetBytes(blockId);
        byte[] weightBytes = BitConverter.GetBytes(weight);
        // The flag is sent as a two-byte value, either 1 or 0.
        byte[] writeReadByte = BitConverter.GetBytes((ushort)(readWrite ? 1 : 0));
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(blockIDBytes);
            Array.Reverse(weightBytes);
            Array.Reverse(writeReadByte);
        }

        // The first 4 bytes are the block ID
        for (int i = 0; i <4; i++)
        {
            tagData[i] = blockIDBytes[i];
        }

        // 5th and 6th bytes are the weight of the block
        for (int i = 0; i < 2; i++)
        {
            tagData[i + 4] = weightBytes[i];
        }

        // 7th and 8th bytes are the WriteRead byte
        for (int i = 0; i < 2; i++)
        {
            tagData[i + 4 + 2] = writeReadByte[i];
        }
        Debug.Log(BitConverter.ToString(tagData));
        // Bytes 8–19 stay zero. For blockId 258, weight 100 and readWrite true, the packet begins
        // 00 00 01 02 00 64 00 01.
        BluetoothLEHardwareInterface.WriteCharacteristic(deviceName, FullUUID(nfcServiceUUID), FullUUID(writeTagUUID), tagData, tagData.Length, true, (res) => {
            GameManager.DebugLog("BT: written successfully ", res);
        });
    }

    /// <summary>
    /// Sends the control state as one byte to the write-flag characteristic, so the enum's
    /// underlying values are what the device receives.
    /// </summary>
    public override void TagWriteControl(TagWriteControlState state)
    {
        byte[] writeControlFlag = new byte[] { (byte)state };
        BluetoothLEHardwareInterface.WriteCharacteristic(deviceName, FullUUID(nfcServiceUUID), FullUUID(writeTagFlagUUID), writeControlFlag, writeControlFlag.Length, true, null);
    }
}
