/*
 * Runs a Bluetooth LE firmware update on one peripheral through a control-point characteristic,
 * which takes opcode requests and sends notifications, and a packet characteristic, which takes
 * raw data. StartFirmwareUpdate initializes Bluetooth if needed and connects. Once the version
 * characteristic is found, its value decides between running the update and asking the device to
 * jump into DFU mode; a jump leads through an intentional disconnect and a scan for the DFU-mode
 * device. The update is a chain of coroutines on config.coroutineCtx: subscribe, start and send
 * size, init packet, receipt setting, image stream, validate, activate. SendRequest installs the
 * pending request's callbacks in requestSuccess and requestError for OnControlNotification to
 * fire, while flags such as hasError, validatingFirmware and waitingForPacketReciept pass state
 * between stages.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/*
    the upper limit on data that is transferred between each receipt is set by the
    'configuration.nPacketsBeforeReciept' field, but is capped by the firmware's buffer size.

    -----

    bool success = false;
	void Start() {
		DeviceFirmwareUpdateService.Configuration config = new DeviceFirmwareUpdateService.Configuration();
		config.coroutineCtx = coroutineHostObj; // must be derived from MonoBehavior
		config.DebugCallback = (string debugMessage) => { Debug.Log (debugMessage); };
		config.firmwareData = hex [1];
		
		DeviceFirmwareUpdateService dfu = new DeviceFirmwareUpdateService (config);
		dfu.StartFirmwareUpdate ("peripheral ID");
	}
*/

public class DeviceFirmwareUpdateService
{
	/// <summary>
	/// Settings for one update; coroutineCtx must be set or StartFirmwareUpdate stops at once, and
	/// a null bluetoothDeviceScript makes it initialize Bluetooth first.
	/// </summary>
	public class Configuration {
		public Action<string> DebugCallback;
		public BluetoothDeviceScript bluetoothDeviceScript;
		/// <summary>
		/// Packets written before waiting for a receipt; it is also sent to the device as a
		/// two-byte value through a ushort cast.
		/// </summary>
		public int nPacketsBeforeReciept = 12;
		/// <summary>
		/// Its length is checked (14 to 20 bytes) only when dfuVersion is above zero, and it is
		/// written as a single packet.
		/// </summary>
		public byte[] initData;
		/// <summary>
		/// Sent in 20-byte packets; its length is the application size announced to the device.
		/// </summary>
		public byte[] firmwareData;
		public MonoBehaviour coroutineCtx;
	}

	public static class Services {
		
		/// <summary>
		/// Passed to and compared with the Bluetooth plugin in string form through ToString().
		/// </summary>
		public static Guid
		DeviceFirmwareUpdate = new Guid("00001530-1212-efde-1523-785feabcd123"),
		BeastsOfBalance = new Guid("6fa40200-bb29-9f50-41a8-fbb751d32430");
	
	}

	public static class Characteristics {
		
		public static Guid
		DFUControlPoint = new Guid("00001531-1212-efde-1523-785feabcd123"),
		DFUPacket = new Guid("00001532-1212-efde-1523-785feabcd123"),
		DFUVersion = new Guid("00001534-1212-efde-1523-785feabcd123"),
		BoBBlockPresentedCharUUID = new Guid("6fa40201-bb29-9f50-41a8-fbb751d32430");
	
	}

	/// <summary>
	/// The opcode is the first byte of every control-point write and notification; success is the
	/// status value expected in a response notification.
	/// </summary>
	static byte
	OpCode_StartDfu = 0x01, //1
	OpCode_InitialzeDFUParameter = 0x02, //2
	OpCode_ReceiveFirmwareImage = 0x03, //3
	OpCode_ValidateFirmware = 0x04, //4
	OpCode_ActiveImageAndReset = 0x05, //5
	OpCode_Reset = 0x06, //6
	OpCode_PacketReceiptNotificationRequest = 0x08, //8
	OpCode_ResponseCode = 0x10, //16
	OpCode_PacketReceiptNotification = 0x11, //17
	OpCode_InitialPacketReceive = 0x0,
	
	success = 0x1,
	OpCode_InitialPacketComplete = 0x1,
	UploadModeMask_Application = 0x04;

	/// <summary>
	/// Replaced by the scanned id once the device reappears in DFU mode.
	/// </summary>
	string targetDeviceId;
	private Configuration config;
	/// <summary>
	/// A null configuration becomes a default one, whose missing coroutineCtx makes
	/// StartFirmwareUpdate refuse to run.
	/// </summary>
	public DeviceFirmwareUpdateService(Configuration _config){
		if (_config == null) {
			config = new Configuration ();
		} else {
			config = _config;
		}
	}
	
	int dfuVersion;
	/// <summary>
	/// Callbacks of the one request currently pending; each SendRequest overwrites them.
	/// </summary>
	Action requestSuccess, requestError;
	int currentFirmwarePacket;

	/// <summary>
	/// Byte count from the latest receipt notification, compared with the bytes actually sent.
	/// </summary>
	int nBytesRecieved;
	bool waitingForPacketReciept;

	Coroutine serviceCountCoroutine;

	public void StartFirmwareUpdate(string _targetDeviceId) {
		// Cleared so that a disconnect leads to a reconnect rather than a DFU scan.
		intentionalDisconnect = false;
		if (config.coroutineCtx == null) {
			Debug("error: requires coroutine context to function");
			return;
		}
		targetDeviceId = _targetDeviceId;
		Debug(targetDeviceId);
		if (config.bluetoothDeviceScript != null) {
            ConnectToPeripheral(_targetDeviceId);
        } else {
            // Connecting waits for the initialize callback; errors are only logged.
            config.bluetoothDeviceScript = BluetoothLEHardwareInterface.Initialize(true, false, () => {
                Debug("initialized bluetooth ");
                ConnectToPeripheral(_targetDeviceId);
            }, ReportError);
        }
    }

	private void OnConnectComplete(string deviceID) {
		Debug("OnConnectComplete");
		targetDeviceId = deviceID;
		return;
	}

	bool attemptingJumpToDFU = false;
	bool hasError = false;
	bool validatingFirmware = false;
	bool intentionalDisconnect = false;
	/// <summary>
	/// After the jump request the disconnect is flagged as intentional, so it starts a scan for the
	/// DFU-mode device; any other disconnect reconnects to the same id.
	/// </summary>
	private void OnDisconnectAction(string deviceID) {
		Debug("OnDisconnectAction" + intentionalDisconnect);

		if (intentionalDisconnect) {
			config.coroutineCtx.StartCoroutine (StartScan ());
			return;
		}

		ConnectToPeripheral (targetDeviceId);
	}

	IEnumerator StartScan() {
		Debug ("waiting to start scan");
		yield return new WaitForSeconds (0.3f);
		Debug ("scan for DFU device");
		// Scans only for devices advertising the DFU service; matches go to FoundDFUDevice.
		BluetoothLEHardwareInterface.ScanForPeripheralsWithServices (new string[]{ Services.DeviceFirmwareUpdate.ToString() }, FoundDFUDevice, null, false);
	}

	private void ConnectToPeripheral(string deviceID) {
		intentionalDisconnect = false;
		Debug ("ConnectToPeripheral deviceID:" + deviceID);
		BluetoothLEHardwareInterface.ConnectToPeripheral(deviceID, OnConnectComplete, null, OnConnectCharacteristicAction, OnDisconnectAction);
	}

	private void OnConnectCharacteristicAction(string connectionName, string serviceId, string characteristicId) {
		
		Debug ("OnConnectCharacteristicAction serviceId:" + serviceId + " characteristicId:" + characteristicId);
		// Only the DFU version characteristic starts anything; other discovered characteristics
		// are just logged.
		if (BluetoothManagerBoth.UUIDIsEqual(characteristicId, Characteristics.DFUVersion.ToString())) {
			
			Debug ("found dfu version characteristic");
			config.coroutineCtx.StartCoroutine(SwitchOnDFUVersionNumber (connectionName, serviceId, characteristicId));
		}
	}

	IEnumerator SwitchOnDFUVersionNumber(string connectionName, string serviceId, string characteristicId) {
		
		// doesn't matter if we're in dfu mode yet or not 
		yield return new WaitForSeconds (0.5f);

		// read version number to see if we're in DFU mode 
		BluetoothLEHardwareInterface.ReadCharacteristic (connectionName, serviceId, characteristicId, 
			(string characteristic, byte[] bytes) => {
				
				Debug ("read DFU version number. device: " + connectionName + " data" + BitConverter.ToString(bytes));
				// A value shorter than two bytes, or any other byte pair, is treated as already in
				// DFU mode.
				if (bytes.Length >= 2 && bytes[0] == 0x1 && bytes[1] == 0) {
					// not in DFU mode
					JumpToDFUMode ();
				} else {
					// in DFU mode, run update as usual
					RunFirmwareUpdate ();
				}
			});
	}

	void RunFirmwareUpdate() {
		Debug ("RunFirmwareUpdate");
		config.coroutineCtx.StartCoroutine (RunFirmwareUpdateCoroutine ());
	}

	/// <summary>
	/// Stages run strictly in order, each after the previous coroutine ends; hasError set after
	/// start, init or receipt setup ends the chain.
	/// </summary>
	IEnumerator RunFirmwareUpdateCoroutine() {

		Debug ("attempt to resubscribe to dfu controlpoint");
		bool subscribed = false;
		BluetoothLEHardwareInterface.SubscribeCharacteristic (targetDeviceId, Services.DeviceFirmwareUpdate.ToString(), Characteristics.DFUControlPoint.ToString(),
			(string res)=>{
				Debug("OnControlNotification subscribe completed (in coroutine)");
				subscribed = true;
			}, OnControlNotification);

		// wait 
		while (!subscribed) {
			// No timeout: this yields every frame until the subscribe callback sets the flag.
			yield return null;
		}

		// initialize fw upload, set target size
		yield return config.coroutineCtx.StartCoroutine (StartDFUAndSendSize ());

		if (hasError) {
			Debug ("error in start dfu and send size");
			yield break;
		}

		// no clue if I'm right about this, but the spec implies the expectation
		// that the (optional) init packet be sent in a single packet (<20 bytes)
		yield return config.coroutineCtx.StartCoroutine (SendInitPacket ());
		if (hasError) {
			Debug ("error in prepare to send init packet");
			yield break;
		}

		// tell the device how many packets to expect
		yield return config.coroutineCtx.StartCoroutine (PrepareToSendFirmware ());

		if (hasError) {
			Debug ("error in prepare to send firmware");
			yield break;
		}

		// spray some data
		yield return config.coroutineCtx.StartCoroutine(SendImageData ());
	}
	
	private void JumpToDFUMode() {
		
		// A second jump, such as after reconnecting to a device whose version still reads as not
		// in DFU mode, is refused and the update stops there.
		if (attemptingJumpToDFU) {
			Debug ("Error: jump to DFU failed");
			return;
		}
		
		Debug ("jumping to dfu mode");
		attemptingJumpToDFU = true;
		config.coroutineCtx.StartCoroutine(SendDFUControl());
	}

	IEnumerator SendDFUControl() {

		Debug ("SendDFUControl");
		yield return new WaitForSeconds (0.5f);
		
		Debug ("SubscribeCharacteristic " + Services.DeviceFirmwareUpdate.ToString() + " " + Characteristics.DFUControlPoint.ToString());
		bool doneSubscribing = false;
		BluetoothLEHardwareInterface.SubscribeCharacteristic (targetDeviceId, Services.DeviceFirmwareUpdate.ToString(), Characteristics.DFUControlPoint.ToString(),
			(string res)=>{
				Debug ("OnControlNotification subscribe completed (in first attempt)");
				doneSubscribing = true;
			}, OnControlNotification );
		
		while (!doneSubscribing) {
			yield return null;
		}

		Debug ("subscribed to dfu control point");
		
		Debug ("sending jump to DFU request");
		
		// Set before the request so the disconnect that follows the jump takes the scan path in
		// OnDisconnectAction.
		intentionalDisconnect = true;

		// SendRequest treats StartDfu as resolved once written, so this returns without waiting
		// for a response; both callbacks only log.
		yield return config.coroutineCtx.StartCoroutine(SendRequest(() => { 
			Debug("jump to dfu success");

		}, () => {
			Debug("jump to dfu failure");

		}, OpCode_StartDfu, new byte[]{UploadModeMask_Application}));

		
		Debug ("sent jump to DFU request");
	}
	
	
	
	// bluetooth events
	void FoundDFUDevice(string id, string name){
		Debug("FoundDFUDevice. id:" + id + " name:" + name);
		// Only an exact name match is used; the scan is stopped after the connect call is made.
		if (name == "BoB_DFU") {
			targetDeviceId = id;
			ConnectToPeripheral (id);
			BluetoothLEHardwareInterface.StopScan();
		}
	}
	
	void OnControlNotification(string characteristicId, byte[] data) {
		if (data.Length > 0) {
			Debug ("OnControlNotification " + BitConverter.ToString (data));
		} else {
			Debug ("OnControlNotification empty");
		}
		// For a response the third byte holds the status, and it resolves whichever request
		// SendRequest last installed.
		if (data [0] == OpCode_ResponseCode) {
			// response to a request
			byte responseStatus = data [2];
			if (responseStatus == success) {
				requestSuccess ();
			} else {
				Debug ("response error ");
				requestError ();
			}
			
		} else if (data [0] == OpCode_PacketReceiptNotification) {
			// Bytes 1 to 4 carry the received count; BitConverter reads them in the platform's
			// byte order.
			byte[] numBytes = new byte[4];
			Array.Copy(data, 1, numBytes, 0, 4);
			nBytesRecieved = (int)BitConverter.ToUInt32(numBytes, 0);
			Debug("got packet reciept, reports " + nBytesRecieved + " bytes recieved");
			// Releases SendImageData's wait for this batch.
			waitingForPacketReciept = false;
		}
	}
	
	/// <summary>
	/// Resets dfuVersion to 0 and fills it in asynchronously from the first two bytes of the
	/// version characteristic.
	/// </summary>
	void AttemptToReadVersionNumber() {
		Debug ("AttemptToReadVersionNumber");
		dfuVersion = 0;
		BluetoothLEHardwareInterface.ReadCharacteristic (targetDeviceId, Services.DeviceFirmwareUpdate.ToString(), Characteristics.DFUVersion.ToString(),
			(string guid, byte[] val)=>{
				// returns little endian meaning we can cast directly to int16
				dfuVersion = BitConverter.ToUInt16 (val, 0); 
			});
	}
	
	// firmware-update forwarding coroutines
	IEnumerator StartDFUAndSendSize() {

		// StartDfu resolves right after its write, so its success or error callback is still
		// installed when the device answers after the size packet below; gotResponse is set only
		// by that answer.
		Debug ("StartDFUAndSendSize");
		bool gotResponse = false;

		// set up callbacks
		Action initSuccess = () => {
			Debug("success sending initialize DFU and firmware size");
			gotResponse = true;
		};
		
		Action initError = () => {
			hasError = true;
			gotResponse = true;
			Debug("error sending initialize DFU and firmware size");
		};

		yield return config.coroutineCtx.StartCoroutine(SendRequest (initSuccess, initError, OpCode_StartDfu, new byte[]{UploadModeMask_Application})); 
		
		// size payload is 12 bytes always. long(32 bits d) for softdevice and bootloader then long for application size (22 bits d)
		uint applicationSize = (uint)config.firmwareData.Length;
		// Example: a 40000-byte image is 0x9C40, so on a little-endian platform the last four
		// payload bytes are 40 9C 00 00, after eight zero bytes.
		byte[] applicationSizeBytes = BitConverter.GetBytes(applicationSize);
		
		byte[] imageSize = new byte[]{
			0, 0, 0, 0, 0, 0, 0, 0,
			applicationSizeBytes[0],
			applicationSizeBytes[1],
			applicationSizeBytes[2],
			applicationSizeBytes[3]};
		
		yield return config.coroutineCtx.StartCoroutine(WritePacket(imageSize));
		while(!gotResponse){
			yield return null;
		}
	}
	
	IEnumerator PrepareToSendFirmware() {
		// The receipt request resolves right after its write. ReceiveFirmwareImage also returns at
		// once, so its success callback, which sets validatingFirmware, runs only when the device
		// next sends a response notification, and SendImageData watches that flag.
		Debug ("PrepareToSendFirmware");

		// two bytes
		ushort nPackets = (ushort)config.nPacketsBeforeReciept;
		byte[] nPacketsBytes = BitConverter.GetBytes (nPackets);
		yield return config.coroutineCtx.StartCoroutine (SendRequest (() => {
			Debug ("success sending packet reciept request");
		}, () => {
			Debug("error sending packet reciept request"); 
			hasError = true;
		}, OpCode_PacketReceiptNotificationRequest, nPacketsBytes));
		yield return config.coroutineCtx.StartCoroutine (SendRequest (() => {
			validatingFirmware = true;
		}, () => {
			Debug("error sending start firmware notice"); 
			hasError = true;
		}, OpCode_ReceiveFirmwareImage, nPacketsBytes));
	}
	
	IEnumerator SendImageData() {
		
		// Each outer pass writes one batch of up to nPacketsBeforeReciept 20-byte packets, then
		// waits for a receipt. Example with 500 bytes and 12 packets: batches end at 240, 480 and
		// 500 bytes, and each receipt must report exactly that count.
		Debug ("SendImageData");
		
		int startByte = 0;
		bool gotError = false;
		// Cleared at the start, so only a response arriving after this point ends the transfer.
		validatingFirmware = false;
		while (nBytesRecieved < config.firmwareData.Length && !gotError && !validatingFirmware && !hasError) {
			int nPacketsBeforeReciept = config.nPacketsBeforeReciept;
			waitingForPacketReciept = true;
			while(nPacketsBeforeReciept > 0 && startByte < config.firmwareData.Length){
				int nBytes = Math.Min(20, config.firmwareData.Length - startByte);
				byte[] firmwarePacket = new byte[nBytes];
				Array.Copy(config.firmwareData, startByte, firmwarePacket, 0, nBytes);
				startByte += nBytes;
				yield return config.coroutineCtx.StartCoroutine(WritePacket(firmwarePacket));
				nPacketsBeforeReciept--;
			}
			
			Debug ("send progress: " + nBytesRecieved + " of " + config.firmwareData.Length);
			
			// wait for reciept notification response, unless validating firmware
			while(waitingForPacketReciept && !validatingFirmware && !hasError){
				yield return null;
			}
			
			// i was off by one initially. should work throughout
			if(startByte != nBytesRecieved && !validatingFirmware){
				Debug("Error: wrong number of bytes reported as sent: (" 
					+ nBytesRecieved + " reported), (" 
					+ startByte + " sent)");
				gotError = hasError = true;
			}
		}
		
		// the image response may still be on its way after the last receipt
		while (!validatingFirmware && !gotError && !hasError) {
			yield return null;
		}
		
		// Reached with the image response in; after an error the coroutine just ends.
		if (validatingFirmware) {

			Debug ("validating firmware");
			yield return config.coroutineCtx.StartCoroutine (SendRequest (() => {
				Debug ("valid firmware!");
			}, () => {
				Debug ("sent firmware invalid"); 
				hasError = true;
			}, OpCode_ValidateFirmware, null));

			if (hasError) {
				yield break;
			}
			
			// activate and reset device. device should reboot with correct image
			Debug ("requesting reactivate");
			// Resolved right after the write, with no callbacks.
			yield return config.coroutineCtx.StartCoroutine (SendRequest(null, null, OpCode_ActiveImageAndReset, null));
			Debug ("should be rebooting with correct firmware");
			
		}
	}
	
	IEnumerator SendInitPacket() {
		
		Debug ("SendInitPacket");

		// These early exits leave hasError unset, so RunFirmwareUpdateCoroutine goes on to the
		// next stage.
		if (dfuVersion > 0) {
			
			if (config.initData.Length < 14) {
				Debug ("init packet wrong length for dfu firmware");
				yield break;
			}
			
			if (config.initData.Length > 20) {
				Debug("init packet is too big to fit in a single send, rewrite this code");
				yield break;
			}
		}
		
		Debug ("sending OpCode_InitialzeDFUParameter OpCode_InitialPacketReceive");
		// This request is resolved right after its write by the special case in SendRequest.
		yield return config.coroutineCtx.StartCoroutine(SendRequest(null, () => { 
			Debug("error when starting init packet");
			hasError = true;
		}, OpCode_InitialzeDFUParameter, new byte[]{OpCode_InitialPacketReceive }));
		
		if (hasError) {
			yield break;
		}

		Debug ("WritePacket config.initData");
		
		yield return config.coroutineCtx.StartCoroutine (WritePacket (config.initData));

		Debug ("sending OpCode_InitialzeDFUParameter OpCode_InitialPacketComplete");
		
		// This one waits for the device's response notification.
		yield return config.coroutineCtx.StartCoroutine(SendRequest(null, () => { 
			Debug("error after sending init packet");
			hasError = true;
		}, OpCode_InitialzeDFUParameter, new byte[]{OpCode_InitialPacketComplete }));
		
		if (hasError) {
			yield break;
		}
	}

	IEnumerator WritePacket(byte[] data) {
		
		// Waits, with no timeout, for the plugin's write callback before the next packet can go
		// out.
		bool finished = false;
		BluetoothLEHardwareInterface.WriteCharacteristic (targetDeviceId, Services.DeviceFirmwareUpdate.ToString(), Characteristics.DFUPacket.ToString(), data, data.Length, false, (string res)=>{
			Debug ("packet sent"); 
			finished = true;
		});
		
		while (!finished) {
			yield return null;
		}
	}
	
	IEnumerator SendRequest(Action success, Action error, byte opcode, byte[] parameters = null) {
		
		// Frames the request as the opcode byte followed by the parameters; for example
		// PacketReceiptNotificationRequest with 12 packets becomes 08 0C 00 on a little-endian
		// platform.
		int nParams = parameters == null ? 0 : parameters.Length;
		
		Debug ("SendRequest to " + targetDeviceId + " opcode:" + opcode + " params:" + (nParams == 0 ? "none" : BitConverter.ToString(parameters)));
		bool writeFinished = false;
		bool gotRes = false;
		
		Action RealSuccess = () => {
			Debug ("SendRequest RealSuccess");
			gotRes = true;
			if (success != null) {
				success ();
			}
		};

		Action RealError = () => {
			Debug ("SendRequest RealError");
			gotRes = true;
			if (error != null) {
				error ();
			}
		};
		
		// Overwriting the shared callbacks means a late notification for an earlier request
		// resolves this one.
		requestSuccess = RealSuccess;
		requestError = RealError;
		
		byte[] data = new byte[1 + nParams];
		
		data [0] = opcode;
		
		if (nParams > 0) {
			for(int i = 0; i < nParams; i++){
				data[i + 1] = parameters[i];
			}
		}

		BluetoothLEHardwareInterface.WriteCharacteristic (targetDeviceId, Services.DeviceFirmwareUpdate.ToString(), Characteristics.DFUControlPoint.ToString(), data, data.Length, true, (string res)=> {
			writeFinished = true;
			Debug("request write finished: " + res);
		});
		
		
		while (!writeFinished) {
			yield return null;
		}

		Debug ("write finished");
		
		// special cases. these requests aren't responded to with the success opcode
		if (opcode == OpCode_ActiveImageAndReset || 
		    opcode == OpCode_Reset ||
		    opcode == OpCode_PacketReceiptNotificationRequest) {
			// These fire the success callback as soon as the write completes.
			RealSuccess();
		}

		// Every caller here passes a parameter with this opcode, so parameters[0] exists.
		if (opcode == OpCode_InitialzeDFUParameter &&
		    parameters[0] == OpCode_InitialPacketReceive) {
			Debug ("assuming that we don't get an ack for starting the init packet stuff");
			RealSuccess ();
		}
		
		// StartDfu and ReceiveFirmwareImage stop waiting without calling a callback; their
		// callbacks stay installed for the response that arrives later.
		if (opcode == OpCode_StartDfu) {
			gotRes = true;
		}
		
		if (opcode == OpCode_ReceiveFirmwareImage) {
			gotRes = true;
		}
		
		// Every other request waits here, without timeout, for OnControlNotification to fire a
		// callback.
		while (!gotRes) {
			yield return null;
		}

		Debug ("got the result, continuing " + opcode + " params:" + (nParams == 0 ? "none" : BitConverter.ToString(parameters)));
	}
	

	void ReportError(string err) {
		Debug ("BT Error: " + err);
	}
	
	/// <summary>
	/// Messages are dropped when no DebugCallback is set.
	/// </summary>
	void Debug(string d) {
		if (config.DebugCallback != null) {
			config.DebugCallback (d);
		}
	}
}
