/*
 * Drives a prototype Bluetooth LE platform. It connects to a peripheral advertising one service,
 * listens on its RX characteristic and writes one-byte commands to its TX characteristic. Connect
 * initializes the plugin with Scan as its callback. Scan filters peripherals by the advertised
 * service, DoConnect tries to connect until the connected flag is set, and MaybeSubscribe records
 * the RX and TX characteristics. Once both are recorded a ping goes out, and the 'S' reply sets
 * testedConnection, which every command sender requires. Incoming messages are dispatched on their
 * first byte.
 */
using UnityEngine;
using System.Collections;


public class BluetoothManagerProto : BluetoothInterface
{
	public string AdvertisedServiceUUID
	{
		get { return advertisedServiceUUID; }
	}
	/// <summary>
	/// Used as the scan filter and compared case-insensitively against reported services. Its
	/// characteristics are matched against the TX and RX constants below.
	/// </summary>
	private string advertisedServiceUUID = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E";

	private byte[] data;
	// reference to device script
	internal BluetoothDeviceScript bluetoothDeviceScript;
	// characteristic used to communicate with Arduino
	private const string TXcharacteristicUUID = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E";
	private const string RXcharacteristicUUID = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E";
	// used to store the service & characteristic UUIDs as Characteristic strings come in
	private string actualServiceUUID;
	/// <summary>
	/// This UUID and actualServiceUUID start null and are set by MaybeSubscribe. Ping and
	/// PokeByteToPlatform write using them, and DisconnectFromBLE resets them to null.
	/// </summary>
	private string actualTXcharacteristicUUID;

	/// <summary>
	/// Set false by TestConnection and Disconnect, and true only when an 'S' reply arrives.
	/// PokeByteToPlatform sends nothing while it is false.
	/// </summary>
	public bool testedConnection;

	// error by the bluetooth handler
	private void ReportError(string error)
	{
		Logging.LogError("proto BLUETOOTH ERROR: ", error);
	}

	public override void Connect()
	{
		// start the bluetooth connection process by initializing the bluetooth device
		bluetoothDeviceScript = BluetoothLEHardwareInterface.Initialize(true, false, Scan, ReportError);
	}

	public override void ConnectImmediately()
	{
		Connect();
	}

	// called when scanning is initilized
	internal void Scan()
	{
		Logging.LogInfo("BT: scan PROTO");
		BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(
			new string[] {advertisedServiceUUID}, 
			DoConnect, null, false
		);
	}

	// reads device until it finds an Arduino to connect to
	internal void DoConnect(string id, string name)
	{
		// The connected flag is set only in DidConnect, so each peripheral reported before then
		// gets a connection attempt.
		if(!connected) { // break this loop once connected
			BluetoothLEHardwareInterface.ConnectToPeripheral(id, DidConnect, FoundService, MaybeSubscribe, null);
		}
	}

	private void DidConnect(string name)
	{
		Logging.LogInfo("BT: connected to ",name);
		connected = true;
		RaiseOnConnected();
	}

	private void FoundService(string name, string service)
	{
		Logging.LogInfo("BT: found service ",name," ", service);
	}

	void MaybeSubscribe(string name, string service, string characteristic)
	{
		Logging.LogInfo("BT: found ", name, ", service ", service, ", characteristic ", characteristic);

		if(service.ToLowerInvariant() == advertisedServiceUUID.ToLowerInvariant() &&
		   characteristic.ToLowerInvariant() == RXcharacteristicUUID.ToLowerInvariant()) {
			// Only the RX branch records the service, so the TX branch's check on
			// actualServiceUUID means RX was already found. Whichever characteristic arrives
			// second triggers the ping.
			actualServiceUUID = service;
			Logging.LogInfo("BT: subscribing to ", name, ", service ", service, ", characteristic ", characteristic);
			BluetoothLEHardwareInterface.SubscribeCharacteristic(name, service, characteristic, null, RecievedData);
			// The ping goes out through the TX characteristic, so it waits until TX has been found.
			if(actualTXcharacteristicUUID != null) {
				TestConnection();
			}
		} else if(service.ToLowerInvariant() == advertisedServiceUUID.ToLowerInvariant() &&
		          characteristic.ToLowerInvariant() == TXcharacteristicUUID.ToLowerInvariant()) {
			Logging.LogInfo("BT: found TX characteristic ", name, ", service ", service, ", characteristic ", characteristic, "");
			actualTXcharacteristicUUID = characteristic;
			if(actualServiceUUID != null) {
				TestConnection();
			}
		} else {
			Logging.LogInfo("BT: not subscribing to ", name, ", service ", service, ", characteristic ", characteristic);
		}
	}

	private void GotNotification(string notification) {
		Logging.LogInfo("notification ", notification);
	}

	public override void Disconnect()
	{
		testedConnection = false;
		// testedConnection is cleared first so command bytes stop at once, before the coroutine's
		// steps run.
		StartCoroutine(DisconnectFromBLE());
	}

	private IEnumerator DisconnectFromBLE()
	{
		// unsubscribe from the RX characteristic
		if(bluetoothDeviceScript != null) {
			if(bluetoothDeviceScript.DiscoveredDeviceList != null) {
				if(bluetoothDeviceScript.DiscoveredDeviceList.Count > 0) {
					BluetoothLEHardwareInterface.UnSubscribeCharacteristic(
						bluetoothDeviceScript.DiscoveredDeviceList[0], 
						advertisedServiceUUID, 
						RXcharacteristicUUID, 
						null
					);
				}
			}
		}
		// The half-second waits space out the unsubscribe, disconnect and deinitialize steps. Each
		// plugin call is skipped when no device was discovered.
		yield return new WaitForSeconds(.5f);

		// disconnect from Arduino
		if(bluetoothDeviceScript != null) {
			if(bluetoothDeviceScript.DiscoveredDeviceList != null) {
				if(bluetoothDeviceScript.DiscoveredDeviceList.Count > 0) {
					BluetoothLEHardwareInterface.DisconnectPeripheral(
						bluetoothDeviceScript.DiscoveredDeviceList[0], null);
				}
			}
		}
		yield return new WaitForSeconds(.5f);

		// deinitialize the bluetooth plugin
		BluetoothLEHardwareInterface.DeInitialize(null);
		// Clearing connected lets DoConnect try again after a later Connect. Clearing both UUIDs
		// holds back the ping until both characteristics are found anew.
		connected = false;
		actualServiceUUID = null;
		actualTXcharacteristicUUID = null;
		yield return new WaitForSeconds(2);
	}

	// parses/processes bluetooth data as it comes in
	private void RecievedData(string characteristic, byte[] data)
	{
		// data is recieved as byte array
		// first byte is message type
		Logging.LogInfo("BT: recieved data from characteristic:" + characteristic + "\n data:" + data);

		if(data == null || data.Length == 0) {
			Logging.LogError("BT: empty serial data");
			return;
		}

		// 'A' layout, most significant byte first: bytes 1-4 are the id, 5-11 a seven-byte uid and
		// 12-13 the weight, 14 bytes in all. For example, bytes 12-13 of 0x01 0x2C give weight
		// 256+44 = 300. A zero weight is dropped without raising the event.
		if(data[0] == 'A') {
			// sendBlockState messageType
			if(!HasLength(data, 14)) {
				return;
			}
			int id = (data[1]<<(3*8))+(data[2]<<(2*8))+(data[3]<<(1*8))+(data[4]);
			ulong uid = ((ulong)data[5]<<(6*8))+((ulong)data[6]<<(5*8))+((ulong)data[7]<<(4*8))+((ulong)data[8]<<(3*8))+((ulong)data[9]<<(2*8))+((ulong)data[10]<<(1*8))+((ulong)data[11]);
			int weight = (data[12]<<(1*8))+(data[13]);
			Logging.LogInfo("BT: block presented:", id, " uid:", uid, " weight:" , weight);
			if(weight == 0)
			{
				Logging.LogError("BT: block weight is 0, pretending it's not there");
				return;
			}
			else
			{
				RaiseOnBlockPresented(uid, id, weight, false, BluetoothInterface.NFCErrorCode.NotSent, -1);
			}
		} else if(data[0] == 'E') {
			// sendWeightState messageType
			if(!HasLength(data, 9)) {
				return;
			}
			// combine 4 bytes into one int
			// BitConverter.ToInt32 requires the byte order to match the system
			byte[] rawReadingBytes 		= new byte[]{data[1], data[2], data[3], data[4]};
			byte[] smoothedReadingBytes  = new byte[]{data[5], data[6], data[7], data[8]};

			// The bytes arrive most significant first. On a little-endian host they are reversed
			// so ToInt32 reads them right, so 00 00 01 F4 becomes 500.
			if(System.BitConverter.IsLittleEndian) {
				System.Array.Reverse(rawReadingBytes);
				System.Array.Reverse(smoothedReadingBytes);
			}

			int rawReading = System.BitConverter.ToInt32(rawReadingBytes, 0);
			int smoothedReading = System.BitConverter.ToInt32(smoothedReadingBytes, 0);
			
			Logging.LogInfo("weight data raw:" + rawReading + " smoothed:" + smoothedReading);
			Logging.LogError("recieved old style weight reading, ignoring");
		} else if(data[0] == 'Q') { // message comes in as 'Q' 
			Logging.LogInfo("BT: Start WW");
			// 'Q' needs only its type byte, so it has no length check.
			GameManager.instance.collapseManager.StartCollapse(WeightManager.CollapseType.Unknown);
		} else if(data[0] == 'G') {
			if(!HasLength(data, 5)) {
				return;
			}
			byte[] weightBytes 		= new byte[]{data[1], data[2], data[3], data[4]};
			if(System.BitConverter.IsLittleEndian) {
				System.Array.Reverse(weightBytes);
			}
			int steadyWeight = System.BitConverter.ToInt32(weightBytes, 0);
			Logging.LogInfo("BT: weight data steady state:", steadyWeight);
		} else if(data[0] == 'S') {
			Logging.LogInfo("BT: PONG!");
			// This is the reply to Ping. It enables PokeByteToPlatform and raises the pong event.
			testedConnection = true;
			RaiseOnPong();
		} else if(data[0] == 'W') {
			if(!HasLength(data, 2)) {
				return;
			}
			// 'W' carries a count byte followed by four bytes per block, so 3 blocks need 3*4+2 =
			// 14 bytes. Block j occupies bytes j*4+2 to j*4+5.
			byte numBlocks = data[1];
			if(!HasLength(data, numBlocks * 4 + 2)) {
				return;
			}
			int[] weights = new int[numBlocks];
			for(int j=0; j<numBlocks; j++) {
				byte[] weightByte = new byte[]{data[j*4+2], data[j*4+3], data[j*4+4], data[j*4+5]};
				if(System.BitConverter.IsLittleEndian) {
					System.Array.Reverse(weightByte);
				}
				weights[j] = System.BitConverter.ToInt32(weightByte, 0);
				// A reading below -2000000 is logged as a possible overflow but still stored.
				if(weights[j] < -2000000) {
					Logging.LogError("BT: possible overflow error! weight is ", weights[j].ToString());
				}
			}
		} else {
			Logging.LogError("BT: Unrecognized serial data :", System.BitConverter.ToString(data));
		}
	}

	// checks that a message carries at least the expected number of bytes
	private bool HasLength(byte[] data, int expected)
	{
		// Logs the whole message in hex before rejecting it, so callers only need to return on
		// false.
		if(data.Length < expected) {
			Logging.LogError("BT: malformed serial data :", System.BitConverter.ToString(data));
			return false;
		}
		return true;
	}

	// turns on the force sensor
	public override void TurnOnStrainGauge ()
	{
		Logging.LogInfo("BT: turn on strain gauge");
		PokeByteToPlatform((byte)'C');
	}

	// turns off the force sensor
	public override void TurnOffStrainGauge ()
	{
		Logging.LogInfo("BT: turn off strain gauge");
		PokeByteToPlatform((byte)'D');
	}

	public void TurnOnRawStrainGauge ()
	{
		Logging.LogInfo("BT: turn on raw strain gauge");
		PokeByteToPlatform((byte)'U');
	}

	public void TurnOffRawStrainGauge ()
	{
		Logging.LogInfo("BT: turn off raw strain gauge");
		PokeByteToPlatform((byte)'V');
	}

	/// <summary>
	/// Like the other command senders here, this sends nothing in the editor or before a pong has
	/// arrived.
	/// </summary>
	public void RequestSteadyStateWeight ()
	{
		Logging.LogInfo("BT: RequestSteadyStateWeight");
		PokeByteToPlatform((byte)'F');
	}

	public void SetSteadyStateWeight()
	{
		Logging.LogInfo("BT: SetSteadyStateWeight");
		PokeByteToPlatform((byte)'P');
	}

	// send test bit to Arduino
	public override void Ping()
	{
		// Ping writes even without a prior pong, because its reply is what sets testedConnection.
		// It writes to the first discovered device and needs both recorded UUIDs, which
		// MaybeSubscribe supplies before calling it.
		Logging.LogInfo("BT: Ping!");
		string deviceNames = string.Empty;
		foreach(var device in bluetoothDeviceScript.DiscoveredDeviceList)
		{
			deviceNames = deviceNames + " " + device;
		}
		Logging.LogInfo("BT: devices: ", deviceNames);
		byte[] data = {(byte) 'S'};
		BluetoothLEHardwareInterface.WriteCharacteristic(
			bluetoothDeviceScript.DiscoveredDeviceList[0], 
			actualServiceUUID, 
			actualTXcharacteristicUUID,
			data, 
			data.Length,
			false,
			null);
	}

	public void TestConnection()
	{
		// Clearing the flag first makes commands wait until this ping's reply arrives.
		testedConnection = false;
		Ping();
	}

	// sends a single command byte to the platform
	private void PokeByteToPlatform(byte byteToSend)
	{
		// Skipped in the editor and until a pong arrives. Skipped bytes are not queued or retried.
		if(!Application.isEditor && testedConnection)
		{
			byte[] data = {(byte) byteToSend};
			BluetoothLEHardwareInterface.WriteCharacteristic(
				bluetoothDeviceScript.DiscoveredDeviceList[0],
				actualServiceUUID, 
				actualTXcharacteristicUUID,
				data, 
				data.Length,
				false,
				null
			);
		}
	}

	#region proto no-ops
	/// <summary>
	/// These overrides only log an error, and GetDeviceInfo never invokes its callback.
	/// </summary>
	public override void PowerDownPlatformElegantly()
	{
		Logging.LogError("BT: PowerDownPlatformElegantly doesn't exist for prototype hardware");
	}
	public override void PowerDownPlatformEmergency()
	{
		Logging.LogError("BT: PowerDownPlatformEmergency doesn't exist for prototype hardware");
	}

	public override void TagWriteData(uint blockId, ushort weight, bool readWrite = true)
	{
		Logging.LogError("BT: TagWriteData doesn't exist for prototype hardware");
	}

	public override void TagWriteControl(BluetoothInterface.TagWriteControlState state)
	{
		Logging.LogError("BT: TagWriteControl doesn't exist for prototype hardware");
	}

	public override void GetDeviceInfo(System.Action<BluetoothInterface.DeviceInfo> callback)
	{
		Logging.LogError("BT: GetDeviceInfo doesn't exist for prototype hardware");
	}
	#endregion
}
