/*
 * Declares what a Unity component must provide to drive a Bluetooth device: connecting and
 * disconnecting, switching a strain gauge on and off, pinging, powering the platform down, writing
 * NFC tag data and fetching device information. Each of these is left abstract for a subclass to
 * implement. Results flow back as C# events: a subclass calls the matching protected Raise method,
 * some of which log first, and that method invokes any subscribers. Battery reports also update
 * public fields, so the latest level can be read without subscribing. WriteDIYTag is the only
 * concrete command; it turns a piece and its weight into a TagWriteData call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public abstract class BluetoothInterface : MonoBehaviour
{
	/// <summary>
	/// The enum is backed by byte and Off is fixed at 0, so Normal and Calibration take 1 and 2 by
	/// implicit numbering. Reordering the members changes those values.
	/// </summary>
	public enum WeightControlState : byte
	{
		Off = 0,
		Normal, 
		Calibration
	}

	public bool connected = false;

	public enum SystemNotificationType : byte
	{
		BatteryLevel = 1,
		ButtonState = 2,
		PowerDown = 3,
		LowBattery = 4
	}

	/// <summary>
	/// NotSent takes 0 and each status after it counts up by one, so STATUS_OK is 1. Inserting a
	/// member shifts every later value.
	/// </summary>
	public enum NFCErrorCode : byte
	{
		NotSent,
		STATUS_OK,
		STATUS_ERROR,
		STATUS_COLLISION,
		STATUS_TIMEOUT,
		STATUS_NO_ROOM,
		STATUS_INTERNAL_ERROR,
		STATUS_INVALID,
		STATUS_CRC_WRONG,
		STATUS_MIFARE_NACK
	}

	public enum ButtonState : byte
	{
		Up,
		Down
	}
	
	public enum TagCategory : byte
	{
		Block = 0,
		Card = 1
	}
	
	public enum TagWriteControlState : byte
	{
		Read = 0,
		WriteNext = 1,
		WritePersistent = 2
	}

	/// <summary>
	/// The first three reasons are numbered 0, 1 and 2 implicitly, while Error is pinned at 255,
	/// the largest byte value.
	/// </summary>
	public enum PowerDownReason : byte
	{
		ButtonHeld,
		BatteryVeryLow,
		FromApp,
		Error = 255
	}

	public class DeviceInfo
	{
		public string manufacturer;
		public string modelNumber;
		public string serialNumber;
		public string hardwareRevision;
		public string firmwareRevision;
		public string softwareRevision;
		public string systemId;

		public override string ToString()
		{
		  return string.Format("[DeviceInfo Manufacturer:{0}, ModelNumber:{1}, SerialNumber:{2}, HardwareRevision:{3}, FirmwareRevision:{4}, SoftwareRevision:{5}, SystemId:{6}]", manufacturer, modelNumber, serialNumber, hardwareRevision, firmwareRevision, softwareRevision, systemId);
		}

		public DeviceInfo()
		{
		}
	}

	/// <summary>
	/// Only RaiseOnNewBatteryLevel updates these fields, so they hold the last reported battery
	/// values. They stay at false and 0 until a report arrives.
	/// </summary>
	public bool batteryLevelVeryLow = false;
	public int batteryLevelPercentage = 0;

	public abstract bool isOn { get; }
	
	public abstract void Connect();

	public abstract void ConnectImmediately();

	public abstract void Disconnect();

	public abstract void TurnOnStrainGauge();
    public abstract void TurnOffStrainGauge();

    public abstract void Ping();

	public abstract void PowerDownPlatformElegantly();

	public abstract void PowerDownPlatformEmergency();

	public abstract void TagWriteData(uint blockId, ushort weight, bool readWrite = true);

	public abstract void TagWriteControl(TagWriteControlState state);

	public abstract void GetDeviceInfo(Action<DeviceInfo> callback);

	public delegate void OnConnected();
	public event OnConnected onConnected;
	
	/// <summary>
	/// Each Raise helper is protected, so only subclasses can fire the event. The null check skips
	/// the call when no handler is subscribed.
	/// </summary>
	protected void RaiseOnConnected()
	{
		if (onConnected != null) { onConnected(); }
	}

	public delegate void OnDisconnected();
	public event OnDisconnected onDisconnected;
	
	protected void RaiseOnDisconnected()
	{
		if (onDisconnected != null) { onDisconnected(); }
	}

	public delegate void OnFailedToConnectInitally();
	public event OnFailedToConnectInitally onFailedToConnectInitally;
	
	protected void RaiseOnFailedToConnectInitally()
	{
		if (onFailedToConnectInitally != null) { onFailedToConnectInitally(); }
	}

	public delegate void OnBlockPresented(ulong uid, int blockID, int weight, bool readWrite, NFCErrorCode errorCode, int batchNumber);
	public event OnBlockPresented onBlockPresented;

	/// <summary>
	/// batchNumber defaults to -1, so a subclass that omits it passes -1 to every handler.
	/// </summary>
	protected void RaiseOnBlockPresented(ulong uid, int blockID, int weight, bool readWrite, NFCErrorCode errorCode, int batchNumber = -1)
	{
		Logging.LogInfo("raise on block presented");
		if (onBlockPresented != null) { onBlockPresented(uid, blockID, weight, readWrite, errorCode, batchNumber); }
	}

	public delegate void OnCardPresented(ulong uid, int cardID, NFCErrorCode errorCode, int batchNumber);
	public event OnCardPresented onCardPresented;

	protected void RaiseOnCardPresented(ulong uid, int cardID, NFCErrorCode errorCode, int batchNumber = -1)
	{
		Logging.LogInfo("raise on card presented");
		if (onCardPresented != null) { onCardPresented(uid, cardID, errorCode, batchNumber); }
	}

	public delegate void OnBlockChecked(ulong uid, int blockID, int weight, bool readWrite, NFCErrorCode errorCode, int batchNumber);
	public event OnBlockChecked onBlockChecked;

	protected void RaiseOnBlockChecked(ulong uid, int blockID, int weight, bool readWrite, NFCErrorCode errorCode, int batchNumber = -1)
	{
		Logging.LogInfo("raise on block checked");
		if (onBlockChecked != null) { onBlockChecked(uid, blockID, weight, readWrite, errorCode, batchNumber); }
	}

	public delegate void OnPong();
	public event OnPong onPong;

	protected void RaiseOnPong()
	{
		Logging.LogInfo("BT: PONG!");
		if (onPong != null) { onPong(); }
	}

	public delegate void OnNewWeightData(IList<int> weights);
	public event OnNewWeightData onNewWeightData;
	
	protected void RaiseOnNewWeightData(IList<int> weights)
	{
		if (onNewWeightData != null) { onNewWeightData(weights); }
	}

    public delegate void OnNewBatteryLevel(bool veryLow, int percentageCharge);
    public event OnNewBatteryLevel onNewBatteryLevel;

    protected void RaiseOnNewBatteryLevel(bool veryLow, int percentageCharge)
    {
		// The fields are set before the event fires, so a handler that reads batteryLevelVeryLow
		// or batteryLevelPercentage sees the new values.
		batteryLevelVeryLow = veryLow;
		batteryLevelPercentage = percentageCharge;
		Logging.LogInfo("BT: Battery level ", (veryLow ? "very low " : string.Empty), percentageCharge);
		if (onNewBatteryLevel != null) { onNewBatteryLevel(veryLow, percentageCharge); }
    }

    public delegate void OnButtonPush(ButtonState buttonState);
    public event OnButtonPush onButtonPush;

    protected void RaiseOnButtonPush(ButtonState buttonState)
    {
		Logging.LogInfo("BT: Button push ", buttonState);
		if (onButtonPush != null) { onButtonPush(buttonState); }
    }

    public delegate void OnPlatformPowerDown(PowerDownReason reason);
    public event OnPlatformPowerDown onPlatformPowerDown;

    protected void RaiseOnPlatformPowerDown(PowerDownReason reason)
    {
		Logging.LogInfo("BT: Platform power down ", reason);
		if (onPlatformPowerDown != null) { onPlatformPowerDown(reason); }
    }

	public void WriteDIYTag(PieceManager.Piece piece, float pieceWeight)
	{
		// Convert.ToUInt16 rounds a float to the nearest integer with ties to even, so 12.5 gives
		// 12 and 13.5 gives 14. A weight that rounds outside 0 to 65535 throws OverflowException.
		// Despite its name, the result is passed as the weight argument.
		ushort blockId = System.Convert.ToUInt16(pieceWeight);
		// Takes the first mapping whose type equals piece and widens its blockID to uint, the type
		// TagWriteData expects.
		uint extendedBlockID = (uint) GameManager.instance.pieceManager.mappings.FirstOrDefault(i => i.type == piece).blockID;
		Logging.LogInfo("write tag bID:", extendedBlockID, " weight:", blockId);
		// Passes true for readWrite, which matches that parameter's default.
		TagWriteData(extendedBlockID, blockId, true);
	}
}
