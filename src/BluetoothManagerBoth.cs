using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.IO;
using Object = UnityEngine.Object;
using Unity.IO.Compression;

/// <summary>
/// Implements BluetoothInterface and reports results only through its RaiseOn* methods. The methods
/// depend on Unity's main-loop callbacks (Update, OnApplicationPause) and on coroutines, so the
/// class runs as a component on a live object.
/// </summary>
public class BluetoothManagerBoth : BluetoothInterface
{
    #region BLUETOOTH ALLOWED
    /// <summary>
    /// Service filter passed to every ScanForPeripheralsWithServices call, so only peripherals
    /// advertising this service reach OnAdvertistingPacket or DoConnectImmediately.
    /// </summary>
    private string[] advertisedServiceUUIDs = {"6FA40000-BB29-9F50-41A8-FBB751D32430"};
    #endregion

    #region DISCOVERED DEVICES
    /// <summary>
    /// One record per advertising id seen during a scan. It is Serializable so the logger's
    /// snapshots of devicesFound can be written to JSON.
    /// </summary>
    [Serializable]
    public class DiscoveredDevice {
        public string id;
        public int rssi;
        public float smoothedRssi; // rssi can be far too variable, so sometimes we'll use smoothed rssi
        /// <summary>
        /// Seconds from Time.realtimeSinceStartup at the latest packet. ConnectToStrongest compares
        /// it with the current time to keep only devices seen in the last second.
        /// </summary>
        public float lastSeenTime;
        public override string ToString()
        {
            return "[DiscoveredDevice] id:" + id + " rssi:" + rssi + " lastSeen:" + lastSeenTime;
        }
    }

    /// <summary>
    /// Grows with each new advertising id and keeps entries between scans. Only ReportError clears
    /// it, when Bluetooth turns out to be off or unavailable.
    /// </summary>
    public List<DiscoveredDevice> devicesFound = new List<DiscoveredDevice>();
    #endregion
    
    #region LAST CONNECTED PLATFORM
    /// <summary>
    /// Id of the peripheral most recently chosen for connection. An empty value means none, and
    /// OnInitializeComplete then scans instead of reconnecting directly. ReportError resets it on
    /// every error.
    /// </summary>
    private string lastConnectedPlatformId = String.Empty;
    #endregion

    #region SIDE BUTTONS
    /// <summary>
    /// Measures the scan window. Update advances it, and its end runs ConnectToStrongest.
    /// </summary>
    public ManualTimer scanningTimer;
    #endregion

    #region CONNECTION PROTOTCOLS
    /// <summary>
    /// Length of the initial scan in seconds. Devices seen in this window compete in
    /// ConnectToStrongest by smoothed signal strength.
    /// </summary>
    private const float connectionScanTime = 8f; // the amount of seconds to scan to make sure we don't dealy
    #endregion
   
    #region FIRMWARE INFO
    // Nordic Uart Service Characteristics with notification support
    private string advertisedServiceUUID = "6E400001-B5A3-F393-E0A9-E50E24DCCA9E";
    /// <summary>
    /// TX and RX are matched only within advertisedServiceUUID, with case-insensitive full-string
    /// comparison. Finding either of them switches the class to the prototype path by clearing
    /// prod.
    /// </summary>
    private const string TXcharacteristicUUID = "6E400002-B5A3-F393-E0A9-E50E24DCCA9E";
    private const string RXcharacteristicUUID = "6E400003-B5A3-F393-E0A9-E50E24DCCA9E";

    /// <summary>
    /// Strings as the peripheral reported them. They are kept so the prototype subscribe and write
    /// calls use exactly the form the plugin handed back.
    /// </summary>
    private string actualServiceUUID;
    private string actualTXcharacteristicUUID;
    private string actualRXcharacteristicUUID;
    
    /// <summary>
    /// Set by MaybeSubscribe as characteristics are discovered. No code in this file sets them back
    /// to false, so they persist across reconnects.
    /// </summary>
    private bool foundTXcharacteristic = false;
    private bool foundRXcharacteristic = false;
    
    // Nuts!
    private const string nfcServiceUUID = "0200";
    /// <summary>
    /// Four-character ids are widened by FullUUID before any subscribe or write, and UUIDIsEqual
    /// widens them before comparing.
    /// </summary>
    private const string blockPresentedCharUUID = "0201";
    private bool foundBlockPresentedChar = false;
    
    private const string writeTagUUID = "0202";
    private const string writeTagFlagUUID = "0203";
    private const string blockWrittenConfirmationUUID = "0204";
    
    // Weight
    private const string weightServiceUUID = "0100";
    private const string weightStreamCharUUID = "0101";
    private bool foundWeightStreamChar = false;
    private const string weightControlCharUUID = "0102";
    private bool foundWeightControlChar = false;
    
    
    // System
    private const string systemServiceUUID = "FF00";
    private const string systemSendCharUUID = "FF01";
    
    private const string systemRecieveCharUUID = "FF02";
    
    /// <summary>
    /// Starts true and is cleared by MaybeSubscribe when a prototype TX or RX characteristic
    /// appears. Subscription, strain gauge control, power down and ping all branch on it.
    /// </summary>
    public bool prod = true;
    
    #endregion
    /// <summary>
    /// Cleared by TestConnection and set when a prototype reply carrying opcode 83 arrives in
    /// RecievedData.
    /// </summary>
    public bool testedConnection = false;
    
    //DFU Service
    public string deviceName;  
    
    // connection
    Coroutine deferSubscriptionCoro;
    /// <summary>
    /// Becomes true in OnInitializeComplete and false in ReportError on adapter-state errors.
    /// Connect uses it to choose between reusing, re-running initialization or tearing down the
    /// device script.
    /// </summary>
    bool _isOn = false;
    
    public override bool isOn {
        get { return _isOn; }
    }

    #region CONNECTING

    public BluetoothManagerBoth() { }

    public TextAsset firmwareInitData;

    public TextAsset firmwareData;

    internal BluetoothDeviceScript bluetoothDeviceScript;


    /// <summary>
    /// Inital means do a full timed scan and pick the strongest device. ConnectImmediately means
    /// reconnect to the remembered id or to the first advertiser seen. Never stops
    /// OnApplicationPause from reconnecting.
    /// </summary>
    public enum ConnectionStage {
        Never,
        Inital,
        ConnectImmediately
    }
    /// <summary>
    /// Inital is also where Connect and ReportError put the stage back, so any fresh connect begins
    /// with a full scan.
    /// </summary>
    ConnectionStage connectionStage = ConnectionStage.Inital; // we should start off the begining of a connect sequence
    
    /// <summary>
    /// Called when a bluetooth error occurred
    /// </summary>
    /// <param name="error">Error.</param>
    private void ReportError(string error)
    {
        // Every error is logged. Only the adapter-state prefixes below change the on flag and the
        // device list, but all errors fall through to the reset at the end.
        GameManager.bluetoothLogger.AddError(this, "both BLUETOOTH ERROR: ", error);
        // These prefixes mark the adapter itself as unusable rather than a single failed
        // operation. Devices already found are then discarded, since they cannot be reached.
        if (error.StartsWith("Bluetooth LE Not Supported")
            || error.StartsWith("Bluetooth LE Not Authorized")
            || error.StartsWith("Bluetooth LE Powered Off")
            || error.StartsWith("Bluetooth LE Not Enabled")
            || error.StartsWith("Bluetooth LE State Unknown")) {
            this._isOn = false;
            devicesFound.Clear();
            GameManager.bluetoothLogger.AddSimpleLine("both BLUETOOTH : is off");
            
            // While a scan is running, its timer end will still run ConnectToStrongest, and that
            // reports failure itself. The failure event is raised here only when no scan is in
            // progress.
            if(!scanningTimer.running)
                RaiseOnFailedToConnectInitally();
        }

        // Forgets the remembered peripheral and returns to a full scan, so the next initialization
        // does not try a direct reconnect after an error.
        lastConnectedPlatformId = String.Empty;
        connectionStage = ConnectionStage.Inital;
    }
    
    void Update ()
    {
        // The scan timer does not advance on its own. It moves only here with Time.time, so its
        // end, and with it ConnectToStrongest, fires from this frame update.
        if(scanningTimer.running)
            scanningTimer.Update(Time.time);
        
    }

    /// <summary>
    /// On resume outside the editor, reconnects when the link was lost, unless the stage is Never.
    /// ConnectImmediately keeps the current stage, so which reconnect path runs still depends on
    /// it.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        // when coming back to the app, try to get the platform back if we lost it
        if (!Application.isEditor && !paused && !connected && connectionStage != ConnectionStage.Never) {
            ConnectImmediately();
        }
    }

    /// <summary>
    /// Connects to the stand
    /// </summary>
    public override void Connect()
    {
        // Resetting the stage makes OnInitializeComplete run the full timed scan, whatever path
        // ran before.
        connectionStage = ConnectionStage.Inital;
        GameManager.bluetoothLogger.AddLog(this, "BT: connect BOTH", false);
        // First call: Initialize creates the device script and calls OnInitializeComplete when
        // ready, with errors sent to ReportError.
        if (this.bluetoothDeviceScript == null) {
            // if we haven't already gotten it before, create it
            GameManager.bluetoothLogger.AddLog(this, "creating BT device script", false);
            bluetoothDeviceScript = BluetoothLEHardwareInterface.Initialize(true, false, OnInitializeComplete, (action) => ReportError(action));
        } else if (this._isOn) {
            // if we've already got it and we're on, then we've just reconnected, do the stuff we do in OnInitializeComplete but a) don't create the BT device script again
            GameManager.bluetoothLogger.AddLog(this, "calling Bluetooth On Initialize Complete from second Connect call", false);
            // The script exists and the adapter is on, so initialization is skipped and the scan
            // starts at once.
            OnInitializeComplete();
        } else {
            //if the coconut BT device script isn't null, but we're not on, we've definitely lost our BT connection and we need to get it back by destroying the BluetoothDevice script and starting the process off again
            BluetoothLEHardwareInterface.DeInitialize(action: () => {
                // The script exists but the adapter is off. After DeInitialize completes, the
                // script reference is dropped and Connect runs again, so it takes the first branch
                // and initializes from scratch.
                bluetoothDeviceScript = null;
                Connect();
            });
        }
    }

    public override void ConnectImmediately()
    {
        // Does not set connectionStage. The branch taken in OnInitializeComplete depends on the
        // stage left by earlier calls: Inital still does a full scan, and ConnectImmediately
        // reconnects directly.
        GameManager.bluetoothLogger.AddLog(this, "ConnectImmediately", false);
        // we attempt a quick and dirty connection, assuming we already scanned at the begining of the level
        if (this.bluetoothDeviceScript == null) { // if we haven't ever connected and we've already got devices pre-cached because of a previous scan
            GameManager.bluetoothLogger.AddLog (this, "creating BT device script", false);
            bluetoothDeviceScript = BluetoothLEHardwareInterface.Initialize (true, false, OnInitializeComplete, action => ReportError (action));

            // Stops any running scan timer without dispatching its end, so ConnectToStrongest is
            // not triggered by a scan this call replaces.
            if(scanningTimer.running) scanningTimer.Cancel(dispatchOnEnd: false);
        } else { // if we jumped here because we're already on, just immediately trigger the reconnect!
            GameManager.bluetoothLogger.AddLog(this, "jumping straight to OnInitializeComplete", false);
            OnInitializeComplete ();
        }
    }

    /// <summary>
    /// Raises when we've finished starting up BT on the device
    /// </summary>
    internal void OnInitializeComplete()
    {
        // Reached from Initialize's completion callback or called directly when the script already
        // exists, so the on flag is set on both routes.
        _isOn = true;
        GameManager.bluetoothLogger.AddLog(this, "both BLUETOOTH : is on", false);
        
        // Full scan path: OnAdvertistingPacket collects advertisers for connectionScanTime
        // seconds, and then ConnectToStrongest chooses among them.
        if(connectionStage == ConnectionStage.Inital) {
            GameManager.bluetoothLogger.AddLog(this, "BT: scan BOTH " + Time.realtimeSinceStartup); // log unity time near scan beginning
        
            foreach (string s in advertisedServiceUUIDs) {
                GameManager.bluetoothLogger.AddLog(this, "scanning for uuid: " + s, false);
            }
        
            // Exceptions from StopScan and from starting the scan are logged and swallowed, so the
            // timer below still starts and ConnectToStrongest still gets its chance to report
            // failure.
            try {
                BluetoothLEHardwareInterface.StopScan();
            } catch (Exception e) {
                Logging.LogException(e);
            }
            
            try {
                // Passes OnAdvertistingPacket as the advertising-info callback, so each packet
                // brings an rssi and raw bytes for devicesFound.
                BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(advertisedServiceUUIDs, null, OnAdvertistingPacket, true);
            } catch (Exception e) {
                Logging.LogException(e);
            }
            
            // The handler is added with += on every full scan. Its end runs ConnectToStrongest
            // once the window elapses.
            scanningTimer.Start(connectionScanTime);
            
            scanningTimer.onTimerEndOnce += ConnectToStrongest;
        } else if(connectionStage == ConnectionStage.ConnectImmediately) {
            
            // if we already have a scan go, then we should cancel it and swithc into connect to strongest proper
            if(scanningTimer.running) {
                // A scan is already running, so its timer is cancelled and the choice is made now.
                // The stage here is ConnectImmediately, so ConnectToStrongest skips selection and
                // goes to its fallback: if still not connected it raises the failure event and
                // rescans, connecting to the first matching advertiser.
                scanningTimer.Cancel(dispatchOnEnd: false);
                ConnectToStrongest();
            } else { // if not, do the 2-second scan thing
                try { // just in case we are already scanning and intercepted between apps
                    // Stops any scan left over from before the app was backgrounded, so the
                    // connect or rescan below does not overlap it.
                    BluetoothLEHardwareInterface.StopScan();
                } catch (Exception e) {
                    Logging.LogException(e);
                }

                //if we already have a perfect match, connect to it straight away (for sleding!)
                if (lastConnectedPlatformId != String.Empty)
                {
                    // A remembered id skips scanning entirely. The empty name only appears in
                    // DoConnectImmediately's log line.
                    DoConnectImmediately(lastConnectedPlatformId, String.Empty);
                }
                else
                {
                    //if we have a stand paired from a previous session, then connect to it as soon as we see it, otherwise just connect to the strongest
                    BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(advertisedServiceUUIDs, DoConnectImmediately, null, true);
                }
            }
        }
    }

    /// <summary>
    /// Callback for bluetooth advertising packets (periodic packets that peripherals broadcast to attempt to get themselves noticed)
    /// </summary>
    /// <param name="id">The device ID</param>
    /// <param name="name">The device name (usually MAC address)</param>
    /// <param name="rssi">Received Signal Strength Indication (Could be interpretted as 'closeness')</param>
    /// <param name="advertisingInfo">Raw data from the device comes through as advertising info</param>
    void OnAdvertistingPacket (string id, string name, int rssi, byte[] advertisingInfo)
    {
        GameManager.bluetoothLogger.AddLog(this,
                                           "id:", id, 
                                           " address:", name, 
                                           " rssi:", rssi,
                                           " advertisingInfo:", BitConverter.ToString(advertisingInfo)); 

        // Devices are keyed by advertising id. A repeated packet updates the same record instead
        // of adding a duplicate.
        DiscoveredDevice device = devicesFound.FirstOrDefault(d => d.id == id);
        
        if(device == null) {
            device = new DiscoveredDevice();
            // A new device starts its smoothed value at the first reading, so smoothing has a real
            // starting point instead of zero.
            device.smoothedRssi = rssi;
        } else {
            // Only non-positive readings feed the smoothed value, with 10% weight each. For
            // example, smoothed -60 and a new reading of -70 give -61. A positive reading still
            // updates rssi below but leaves the smoothed value unchanged.
            if(rssi <= 0)
                device.smoothedRssi = Mathf.Lerp(device.smoothedRssi, rssi, 0.1f);
        }
        
        device.id = id;
        device.rssi = rssi;
        device.lastSeenTime = Time.realtimeSinceStartup;
        
        // Covers the new-device case only. An existing record is already in the list and was
        // updated in place.
        if(!devicesFound.Contains(device))
            devicesFound.Add(device);
    }

    /// <summary>
    /// Runs when the scan timer ends, or directly from OnInitializeComplete and WasDisconnected. It
    /// selects a device only while the stage is Inital. Every other case, including an empty device
    /// list, falls through to the failure and rescan path at the end.
    /// </summary>
    void ConnectToStrongest()
    {
        GameManager.bluetoothLogger.AddLog(this, "connecting to strongest", false);
        
        // Requiring Inital means only the full-scan path picks by signal strength. After one pick
        // the stage becomes ConnectImmediately, so later calls go to the fallback branch.
        if(devicesFound.Any() && connectionStage == ConnectionStage.Inital) {
            foreach (DiscoveredDevice d in devicesFound)
                GameManager.bluetoothLogger.AddLog(this, 
                                                   "seen " + d.id + " (rssi:" + d.rssi + 
                                                   " last seen " + (Time.realtimeSinceStartup - d.lastSeenTime) + 
                                                   " secs ago)");
            
            // we don't connect to the closest device, because rssi might be showing positive from any rouge peripheral. If the stand is available, it should have a negative rssi
            List<DiscoveredDevice> standsFound = devicesFound.Where(d => d.rssi <= 0).ToList();
            
            // Devices with positive rssi are already excluded. Among the rest, ones seen within
            // the last second are preferred when there are any, otherwise all remain candidates.
            if(standsFound.Any()) {
                // only take devices we saw in the last second
                List<DiscoveredDevice> standsJustSeen = standsFound.Where(d => Time.realtimeSinceStartup - d.lastSeenTime < 1f).ToList();
                
                if(standsJustSeen.Any()) standsFound = standsJustSeen;
                
                // Picks the highest smoothed rssi, meaning the least negative. Example: A at -55
                // seen 3 s ago and B at -70 seen 0.2 s ago gives B, because only B passes the
                // one-second filter.
                DiscoveredDevice closestStand = standsFound.MaxBy(d => d.smoothedRssi);
                
                
                GameManager.bluetoothLogger.AddLog(this, 
                                                   "connecting to " + closestStand.id + 
                                                   " (rssi:" + closestStand.rssi + 
                                                   " last seen " + (Time.realtimeSinceStartup - closestStand.lastSeenTime) + 
                                                   " secs ago)");
                
                // Skipped when a link already exists. The method still returns here, so the
                // failure path below does not run.
                if (!connected) {
                    BluetoothLEHardwareInterface.StopScan();
                    
                    // Remembering the id and switching the stage lets a later resume or
                    // re-initialization reconnect directly to this device without a timed scan.
                    lastConnectedPlatformId = closestStand.id;
                    connectionStage = ConnectionStage.ConnectImmediately;
                    
                    // Connection events arrive through these callbacks. DidConnect marks the link
                    // up, FoundService logs, MaybeSubscribe gathers characteristics and
                    // WasDisconnected handles loss.
                    BluetoothLEHardwareInterface.ConnectToPeripheral(
                        closestStand.id,
                        DidConnect,
                        FoundService,
                        MaybeSubscribe,
                        WasDisconnected);
                }
                
                return;
            }
        } 
        
        GameManager.bluetoothLogger.AddLog(this, "no devices found or connecting immediately", false);
        //looks like we didn't get the stand, try again but with no device valid device restrictions
        if (!connected) {
            // Failure is reported first. Then an untimed scan is started that connects to the
            // first advertiser of the service via DoConnectImmediately, with no rssi selection.
            GameManager.bluetoothLogger.AddLog(this, "RaiseOnFailedToConnectInitally", false);
            
            RaiseOnFailedToConnectInitally();
            
            BluetoothLEHardwareInterface.StopScan();
            BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(advertisedServiceUUIDs, DoConnectImmediately, null, true);
        }
    }
   
    /// <summary>
    /// Scan callback for direct connection, also called with the remembered id. It records the id
    /// and stage in the same way ConnectToStrongest does, then connects unless already connected.
    /// </summary>
    internal void DoConnectImmediately(string id, string name)
    {
        // temp way of logging error instead of crashing
        try {
            // The log reads the first entry of the plugin's discovered list. When that list is
            // empty, the catch writes an alternate line so the connect below still runs.
            GameManager.bluetoothLogger.AddLog(this, 
                                               "DoConnectImmediately id:", id, 
                                               " name:", name, 
                                               " bluetoothDeviceScript.DiscoveredDeviceList[0]:", bluetoothDeviceScript.DiscoveredDeviceList[0]); 
        } catch (Exception) {
            GameManager.bluetoothLogger.AddLog(this, 
                                               "DoConnectImmediately id:", id, 
                                               " name:", name, 
                                               " bluetoothDeviceScript.DiscoveredDeviceList[0]: out of range"); 
        }
        
        // Each discovery callback can arrive while a link is up. The connected check keeps those
        // from starting a second connection.
        if (!connected) {
            BluetoothLEHardwareInterface.StopScan();
            lastConnectedPlatformId = id;
            connectionStage = ConnectionStage.ConnectImmediately;
            
            BluetoothLEHardwareInterface.ConnectToPeripheral(id, DidConnect, FoundService, MaybeSubscribe, WasDisconnected);
        }
    }

    /// <summary>
    /// Called once the peripheral link is up. The name it receives becomes deviceName, which every
    /// later subscribe, write, read and disconnect call uses as the target.
    /// </summary>
    void DidConnect (string name)
    {
        GameManager.bluetoothLogger.AddLog(this, "BT: connected to " + name);
        connected = true;
        deviceName = name;
        RaiseOnConnected();
    }

    void FoundService(string name, string service)
    {
        GameManager.bluetoothLogger.AddLog(this, "BT: found service " + name + " " +  service);
    }
    
    /// <summary>
    /// Runs once per discovered characteristic. Each match sets a flag, and once either a full
    /// production set or a full prototype set is known, it (re)starts a one-second deferred
    /// subscription.
    /// </summary>
    void MaybeSubscribe(string name, string service, string characteristic)
    {
            GameManager.bluetoothLogger.AddLog(this,
                                               "BT: found characteristic. name:" + name + 
                                               " service: " + service + 
                                               " characteristic: " + characteristic
                                               , false);
        // UUIDIsEqual widens the short ids, so the reported full UUIDs match in any letter case.
        if (UUIDIsEqual(service, nfcServiceUUID) && UUIDIsEqual(characteristic, blockPresentedCharUUID)) {
            GameManager.bluetoothLogger.AddLog(this, "block presented characteristic info: " + name + " " + service + " " + characteristic, false);
            foundBlockPresentedChar = true;
        }
        
        if (UUIDIsEqual(service, weightServiceUUID) && UUIDIsEqual(characteristic, weightStreamCharUUID)) {
            foundWeightStreamChar = true;
        }

        if (UUIDIsEqual(service, weightServiceUUID) && UUIDIsEqual(characteristic, weightControlCharUUID)) {
            foundWeightControlChar = true;
        }

        // The prototype match is a plain case-insensitive comparison of full strings. Any
        // prototype characteristic clears prod, and DeferSubscription reads that flag when it
        // fires.
        if (service.ToLowerInvariant() == advertisedServiceUUID.ToLowerInvariant() && 
            characteristic.ToLowerInvariant() == RXcharacteristicUUID.ToLowerInvariant()) {
            actualServiceUUID = service;
            actualRXcharacteristicUUID = characteristic;
            foundRXcharacteristic = true;
            prod = false;
        }
        
        if (service.ToLowerInvariant() == advertisedServiceUUID.ToLowerInvariant() &&
            characteristic.ToLowerInvariant() == TXcharacteristicUUID.ToLowerInvariant()) {
            prod = false;
            foundTXcharacteristic = true;
            actualTXcharacteristicUUID = characteristic;
        }
        
        
        // Each qualifying discovery stops the pending coroutine and starts a new one. Subscription
        // therefore happens one second after the last qualifying characteristic is found, rather
        // than once per match.
        if(foundRXcharacteristic && foundTXcharacteristic) {
            if(deferSubscriptionCoro != null) StopCoroutine(deferSubscriptionCoro);
            deferSubscriptionCoro = StartCoroutine(DeferSubscription());
        }

        // Production needs the weight stream, weight control and block presented characteristics
        // together. Because the flags persist, this check can also pass on later discoveries.
        if (foundWeightStreamChar && foundWeightControlChar && foundBlockPresentedChar) {
            if(deferSubscriptionCoro != null) StopCoroutine(deferSubscriptionCoro);
            deferSubscriptionCoro = StartCoroutine(DeferSubscription());
        }
    }
    
    /// <summary>
    /// The one-second wait lets discovery settle before subscribing. prod is read only when the
    /// wait ends, so a prototype characteristic found during the wait still switches the path.
    /// </summary>
    IEnumerator DeferSubscription()
    {
        yield return new WaitForSeconds(1f);
        
        if(prod)
            SubscribeAndEnableProduction();
        else
            SubscribeAndEnablePrototype();
    }

    /// <summary>
    /// Subscribes in a nested chain, each step started from the previous one's completion callback:
    /// weight stream, then block presented, then system send, then block written confirmation. Each
    /// call's last argument is the notification handler for that characteristic.
    /// </summary>
    void SubscribeAndEnableProduction()
    {
        GameManager.bluetoothLogger.AddLog(this, "subscribing to production mode");
        GameManager.bluetoothLogger.AddLog(this, "attempting subscribe: " +
                                           this.deviceName + " " +
                                           FullUUID(weightServiceUUID) + " " +
                                           FullUUID(weightStreamCharUUID));
        // Weight stream notifications go to WeightDataCallback. The next subscription starts only
        // after this one reports completion.
        BluetoothLEHardwareInterface.SubscribeCharacteristic(
            this.deviceName, 
            FullUUID(weightServiceUUID), 
            FullUUID(weightStreamCharUUID),
            (res1 => {
                GameManager.bluetoothLogger.AddLog(this, "completed subscribe to weight service: " + res1, false);
                
                GameManager.bluetoothLogger.AddLog(this, "attempting subscribe: " +
                                                   this.deviceName + " " + 
                                                   FullUUID(nfcServiceUUID) + " " +
                                                   FullUUID(blockPresentedCharUUID));
                // Block presented notifications go to BlockPresentedCallback. Both the system
                // subscription and the delayed weight turn-on start from this completion.
                BluetoothLEHardwareInterface.SubscribeCharacteristic(
                    this.deviceName,
                    FullUUID(nfcServiceUUID),
                    FullUUID(blockPresentedCharUUID),
                    (res => {
                        GameManager.bluetoothLogger.AddLog(this, "completed subscribe to nfc service: " + res);
                        // System send notifications go to SystemCallback, and the tag-write
                        // confirmation is subscribed only after this completes.
                        BluetoothLEHardwareInterface.SubscribeCharacteristic(this.deviceName, FullUUID(systemServiceUUID), FullUUID(systemSendCharUUID), (res2) => {
                            GameManager.bluetoothLogger.AddLog(this, "completed subscribe to system service: " + res2);
                            
                            // Confirmations of tag writes arrive here and are parsed by
                            // CheckTagCallback.
                            BluetoothLEHardwareInterface.SubscribeCharacteristic(
                                this.deviceName,
                                FullUUID(nfcServiceUUID),
                                FullUUID(blockWrittenConfirmationUUID),
                                (res3) => {
                                    GameManager.bluetoothLogger.AddLog(this, "completed subscribe to checktag service " + res3);                             
                                },
                                CheckTagCallback);
                        }, SystemCallback);
                        // Starts alongside the system subscription rather than after it. The
                        // weight stream is enabled one second after the block presented
                        // subscription completes.
                        StartCoroutine( DelayedTurnOnWeight() );
                    }), 
                    BlockPresentedCallback);
            }), 
            WeightDataCallback
        );
    }
    
    /// <summary>
    /// Waits a second after the subscriptions before writing the weight control characteristic,
    /// which TurnOnStrainGauge does on the production path.
    /// </summary>
    IEnumerator DelayedTurnOnWeight()
    {
        yield return new WaitForSeconds(1f);
        
        //now we have subscribed, we can turn on the weight service
        this.TurnOnStrainGauge();    
    }
    
    /// <summary>
    /// Prototype hardware uses one notify characteristic. RecievedData parses everything on it, and
    /// after subscribing the strain gauge is enabled and a ping is sent to test the link.
    /// </summary>
    void SubscribeAndEnablePrototype()
    {
        BluetoothLEHardwareInterface.SubscribeCharacteristic(this.deviceName, actualServiceUUID, actualRXcharacteristicUUID, res => {
            GotNotification(res);
            //now we have subscribed, we can turn on the stand
            this.TurnOnStrainGauge();
            TestConnection();
        }, RecievedData);
    }

    void GotNotification(string notification)
    {
        GameManager.bluetoothLogger.AddLog(this, "notification " + notification);
    }
    
    /// <summary>
    /// Returns true when data is non-null and holds at least length bytes. Otherwise it logs the
    /// expected and actual sizes, counting null as 0, so callers can simply return.
    /// </summary>
    private bool PacketHasLength(byte[] data, int length)
    {
        if (data != null && data.Length >= length) return true;
        GameManager.bluetoothLogger.AddError(this, "BT: packet too short, expected " + length + " bytes, got " + (data == null ? 0 : data.Length));
        return false;
    }

    /// <summary>
    /// Two-byte packet: a notification type, then a value. The value is a battery level for the two
    /// battery types, or is cast to a button state or power-down reason.
    /// </summary>
    void SystemCallback(string characteristic, byte[] data)
    {
        if (!PacketHasLength(data, 2)) return;
        // The cast accepts any byte. Values with no matching case reach the default branch and are
        // logged as errors.
        SystemNotificationType type = (SystemNotificationType) data[0];
        switch (type) {
            case SystemNotificationType.BatteryLevel:
                RaiseOnNewBatteryLevel(false, data[1]);
                break;
            case SystemNotificationType.ButtonState:
                RaiseOnButtonPush((ButtonState) data[1]);
                break;
            case SystemNotificationType.PowerDown:
                RaiseOnPlatformPowerDown((PowerDownReason) data[1]);
                break;
            case SystemNotificationType.LowBattery:
                RaiseOnNewBatteryLevel(true, data[1]);
                break;
            default:
                GameManager.bluetoothLogger.AddError(this, "BT: Recieved system callback, unknown type " + type.ToString());
                break;
        }
    }

    /// <summary>
    /// Layout: bytes 0-6 tag uid, 7 category, 8-10 block id, 11-12 weight, then optional 13 flags,
    /// 14 batch number and 19 NFC error code. All multi-byte fields are big-endian. Optional fields
    /// left absent stay 0.
    /// </summary>
    void BlockPresentedCallback(string characteristic, byte[] data)
    {
        // Thirteen bytes cover the uid, category, id and weight. The later fields are read only
        // when the packet is long enough.
        if (!PacketHasLength(data, 13)) return;
        byte[] uid = new byte[8];
        byte byte0categroy;
        byte[] expectedByte4tweight = new byte[4];
        byte[] weight2Bytes = new byte[2];
        byte byte13flags = 0;
        byte byte14batchNo = 0;
        byte byte19NFCErrorCode = 0;
        
        // The first 7 bytes fill uid[1..7] and uid[0] stays zero; after the reversal below that
        // zero becomes the most significant byte, so the 7-byte tag id reads as big-endian in a
        // ulong.
        for (int i = 0; i < 7; i++) {
            uid[i + 1] = data[i];
        }
        
        byte0categroy = data[7];
        
        // The three id bytes fill positions 1-3 of a four-byte buffer, leaving the top byte 0.
        // Bytes 00 01 02 give id 258.
        for (int i = 0; i < 3; i++) {
            expectedByte4tweight[i + 1] = data[i + 8];
        }
        
        // Two big-endian weight bytes. 01 F4 gives 500, and values above 7FFF read as negative in
        // the Int16.
        for (int i = 0; i < 2; i++) {
            weight2Bytes[i] = data[i + 8 + 3];
        }

        // Bytes 13 and 14 are each read when present. Byte 19 needs a packet of at least 20 bytes,
        // otherwise the error code stays 0.
        if (data.Length > 13) {
            byte13flags = data[13];
        }

        if (data.Length > 14) {
            byte14batchNo = data[14];
        }

        if (data.Length >= 20) {
            byte19NFCErrorCode = data[19];
        }

        // BitConverter reads in machine order, so on little-endian machines the big-endian buffers
        // are reversed before conversion.
        if (BitConverter.IsLittleEndian) {
            Array.Reverse(uid);
            Array.Reverse(expectedByte4tweight);
            Array.Reverse(weight2Bytes);
        }

        ulong uidInt = BitConverter.ToUInt64(uid, 0);
        TagCategory tagCat = (TagCategory) byte0categroy;
        Int32 blockIntID = BitConverter.ToInt32(expectedByte4tweight, 0);
        Int16 weightInt = BitConverter.ToInt16(weight2Bytes, 0);
        
        // Only bit 0 of the flags byte is used. Any odd value means the tag is read-write.
        bool readWrite = !((byte13flags & 1) == 0);
        
        int batchNo = byte14batchNo;
        
        NFCErrorCode nfcError = (NFCErrorCode) byte19NFCErrorCode;
        
        Logging.LogInfo(BitConverter.ToString(data));
        Logging.LogInfo("BT: block presented. cat:" + byte0categroy + " bID:" + blockIntID + " uid:" + uidInt + " weight:" + weightInt + " readWrite:" + readWrite + "batchNo:" + batchNo);
        
        //for compatibility with linnear hardware - block weight of 0 means reconsignment, not real nut
        if (byte0categroy == 0 && blockIntID == 0 && weightInt == 0 && !readWrite && batchNo == 1) {
            // A packet with category 0, id 0, weight 0, the read-write bit clear and batch 1 is
            // reported as read-write.
            readWrite = true;
        }
        
        // The category byte picks the event. A card event carries no weight or read-write flag.
        // Unknown categories are only logged, and no event is raised.
        switch (tagCat) {
            case TagCategory.Block:
                RaiseOnBlockPresented(uidInt, blockIntID, weightInt, readWrite, nfcError, batchNo);
                break;
            case TagCategory.Card:
                RaiseOnCardPresented(uidInt, blockIntID, nfcError, batchNo);
                break;
            default:
                Logging.LogError("unrecognized category " + byte0categroy);
                break;
        }
    }
    
    /// <summary>
    /// Same decoding as BlockPresentedCallback, except there is no category byte: the block id is
    /// four bytes at 7-10 and the weight is at 11-12. The result is raised as a block-checked
    /// event.
    /// </summary>
    void CheckTagCallback(string characteristic, byte[] data) {
        if (!PacketHasLength(data, 13)) return;
        byte[] uid = new byte[8];
        byte[] expectedByte4tweight = new byte[4];
        byte[] weight2Bytes = new byte[2];
        byte byte13flags = 0;
        byte byte14batchNo = 0;
        byte byte19NFCErrorCode = 0;
        
        for (int i = 0; i < 7; i++) {
            uid[i + 1] = data[i];
        }
        
        // All four id bytes are used here. Bytes 00 00 01 02 at offset 7 give 258.
        for (int i = 0; i < 4; i++) {
            expectedByte4tweight[i] = data[i + 7];
        }
        
        for (int i = 0; i < 2; i++) {
            weight2Bytes[i] = data[i + 7 + 4];
        }

        if (data.Length > 13) {
            byte13flags = data[13];
        }

        if (data.Length > 14) {
            byte14batchNo = data[14];
        }

        if (data.Length >= 20) {
            byte19NFCErrorCode = data[19];
        }
        
        if (BitConverter.IsLittleEndian) {
            Array.Reverse(uid);
            Array.Reverse(expectedByte4tweight);
            Array.Reverse(weight2Bytes);
        }
        
        // The uid is seven tag bytes padded to eight with a leading zero, so a tag of 00 00 00 00
        // 00 01 00 reads as 256.
        ulong uidInt = BitConverter.ToUInt64(uid, 0);
        Int32 blockIntID = BitConverter.ToInt32(expectedByte4tweight, 0);
        Int16 weightInt = BitConverter.ToInt16(weight2Bytes, 0);
        
        bool readWrite = !((byte13flags & 1) == 0);
        
        int batchNo = byte14batchNo;
        
        NFCErrorCode nfcError = (NFCErrorCode) byte19NFCErrorCode;

        GameManager.bluetoothLogger.AddLog(this, "BT: error code: " + byte19NFCErrorCode + "block checked:" + blockIntID + " uid:" + uidInt + " weight:" + weightInt + " readWrite:" + readWrite + " batchNo:" + batchNo);
        RaiseOnBlockChecked(uidInt, blockIntID, weightInt, readWrite, nfcError, batchNo);
    }

    #endregion

    #region RECEIVE WEIGHT
    /// <summary>
    /// Reused for each weight packet. The same list instance is passed to RaiseOnNewWeightData and
    /// cleared again on the next packet, so a listener that keeps it will see it change.
    /// </summary>
    private List<int> weights = new List<int>();
    byte[] weightdata = new byte[4];
    
    /// <summary>
    /// Reads consecutive four-byte big-endian integers. A trailing group shorter than four bytes is
    /// ignored, and Int32.MinValue ends the packet early.
    /// </summary>
    void WeightDataCallback(string characteristic, byte[] data)
    {   
        // Clearing first means a null or empty packet leaves the list empty, so no event is raised
        // for it.
        weights.Clear();
        if (data == null) return;
        // The bound i + 4 <= Length stops before a partial group. For example, a 10-byte packet
        // yields two values and drops 2 bytes.
        for(var i = 0; i + 4 <= data.Length; i+=4) {
            
            for(var j = 0; j < 4; j++) {
                weightdata[j] = data[i + j];
            } 
            
            if (BitConverter.IsLittleEndian)
                Array.Reverse(weightdata);
            
            Int32 w = BitConverter.ToInt32(weightdata, 0);
            
            // Int32.MinValue acts as an end marker. Bytes 00 00 01 00 80 00 00 00 yield only
            // [256].
            if (w != Int32.MinValue)
                weights.Add(w);
            else
                break;
        }
        
        // Only non-empty sets are raised.
        if(weights.Count != 0)
            RaiseOnNewWeightData(weights); // tell wormsign we have a new set of BtWeights
    }
    
    /// <summary>
    /// Prototype notification parser. The first byte is an opcode, and each branch checks the
    /// length it needs before reading, so short packets are logged and dropped.
    /// </summary>
    void RecievedData(string characteristic, byte[] data)
    {
        if (!PacketHasLength(data, 1)) return;

        if(data[0] == 65) // if we get an A
        {
            if (!PacketHasLength(data, 14)) return;
            // Opcode 'A' layout: bytes 1-4 block id, 5-11 seven-byte uid and 12-13 weight, all
            // big-endian and assembled with shifts, so this works in any machine byte order.
            Int32 blockId = (data[1]<<24) + (data[2]<<16) + (data[3]<<8) + data[4];
            UInt64 uid = ((UInt64)data[5]<<48) + ((UInt64)data[6]<<40) + ((UInt64)data[7]<<32) + ((UInt64)data[8]<<24) + ((UInt64)data[9]<<16) + ((UInt64)data[10]<<8) + data[11];
            int weight = (data[12]<<8) + data[13];
            // ignore the tag byte for simple blocks
            GameManager.bluetoothLogger.AddLog(this, "BT: block presented:" + blockId + " uid:" + uid + " weight:" + weight);
            // A weight of 0 is treated as no block present, and no event is raised.
            if (weight == 0) {
                GameManager.bluetoothLogger.AddError(this, "BT: block weight is 0, pretending it's not there");
                return;
            }
            
            // Prototype blocks are reported as read-only, with NotSent as the NFC status and batch
            // number -1.
            RaiseOnBlockPresented(uid, blockId, weight, false, NFCErrorCode.NotSent, -1);
        }
        else if(data[0] == 69) // E for experimental
        {
            if (!PacketHasLength(data, 9)) return;
            // Bytes 1-4 form one big-endian weight. It is raised as a one-element list.
            byte[] weightdata = {data[1], data[2], data[3], data[4]}; // take the 2-5th bytes for the weight
            byte[] stabilitydata = {data[5], data[6], data[7], data[8]}; // and the 6-9th for stablity (not in current build)
            
            if (BitConverter.IsLittleEndian) { 
                Array.Reverse(weightdata);
                Array.Reverse(stabilitydata);
            }
            
            Int32 weight = BitConverter.ToInt32(weightdata,0);
            List<int> newWeights = new List<int>();
            newWeights.Add(weight);
            RaiseOnNewWeightData(newWeights);
        }
        // Opcode 81 is 'Q' now
        else if(data[0] == 81) // Q for quit
        {
            GameManager.bluetoothLogger.AddLog(this, "BT: Start WW", false);
            GameManager.instance.collapseManager.StartCollapse(WeightManager.CollapseType.Unknown);
        }
        else if (data[0] == 71)
        {
            if (!PacketHasLength(data, 5)) return;
            byte[] weightdata = {data[1], data[2], data[3], data[4]};
            
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(weightdata);
            }
            
            int weight = BitConverter.ToInt32(weightdata, 0);
            
            
            GameManager.bluetoothLogger.AddLog(this, "BT: weight data steady state:" + weight);
        }
        else if(data[0] == 83)
        {
            GameManager.bluetoothLogger.AddLog(this, "BT: PONG!", false);
            // Marks the link as tested. TestConnection clears this flag before pinging.
            testedConnection = true;
            RaiseOnPong(); 
        }
        else if(data[0] == 87)
        {
            if (!PacketHasLength(data, 2)) return;
            byte numBytes = data[1];
            // Byte 1 gives the count n, and the packet must hold 2 + 4n bytes. For example, n = 2
            // needs 10 bytes, and the values start at offsets 2 and 6.
            if (!PacketHasLength(data, 2 + numBytes * 4)) return;
            
            // be mindful of overflow, prototype unit 2 has a loose strain gauge connection
            
            int[] weights = new int[numBytes];
            
            for(int i = 0; i < numBytes; i++) {
                byte[] weightdata = {data[i*4 + 2], data[i*4+3], data[i*4+4], data[i*4+5]}; // take the 2-5th bytes for the weight
                
                if (BitConverter.IsLittleEndian) { 
                    Array.Reverse(weightdata);
                }
                
                weights[i] = BitConverter.ToInt32(weightdata,0);
                // Values below -2,000,000 are logged as errors but still included in the raised
                // data.
                if(weights[i] < -2000000) {
                    GameManager.bluetoothLogger.AddError(this, "BT: possible overflow error! weight is " + weights[i].ToString());
                }
            }
            
            // The array is converted to a fresh list for the event, so unlike WeightDataCallback
            // each packet yields its own list.
            RaiseOnNewWeightData(weights.ToList());
        }
        else
            GameManager.bluetoothLogger.AddError(this, "BT: Unrecognized serial data :" + BitConverter.ToString(data)); 
        
    }
    #endregion
    
    #region DISCONNECT
    /// <summary>
    /// Also exposed as a context-menu item. It clears the connected flag before raising the
    /// disconnect event, so listeners see the link as down.
    /// </summary>
    [ContextMenu("WasDisconnected")]
    void WasDisconnected (string id) {
        GameManager.bluetoothLogger.AddLog(this, "platform disconnected", false);
        
        connected = false;
        
        // if this is for real, reconnect
        if(GameManager.instance == null) {
            ConnectToStrongest(); // initiate reconnect!
        }
        
        RaiseOnDisconnected();
    }

    /// <summary>
    /// Disconnects this stand
    /// </summary>
    public override void Disconnect()
    {
        // Targets deviceName, the name stored by DidConnect. Nothing here waits for completion or
        // changes the flags.
        BluetoothLEHardwareInterface.DisconnectPeripheral(deviceName, null);
    }

    #endregion

    #region COMMS

    /// <summary>
    /// Expands a four-character short id into the full UUID used for subscribe and write calls. For
    /// example, "0101" becomes "6fa40101-bb29-9f50-41a8-fbb751d32430".
    /// </summary>
    private static string FullUUID (string uuid) {
        return "6fa4" + uuid + "-bb29-9f50-41a8-fbb751d32430";
    } 
    
    /// <summary>
    /// Widens any four-character argument first, then compares case-insensitively. "0201" matches
    /// the full UUID in either letter case, while other lengths are compared as given.
    /// </summary>
    public static bool UUIDIsEqual(string uuid1, string uuid2) {
        if(uuid1.Length == 4) uuid1 = FullUUID(uuid1);
        if(uuid2.Length == 4) uuid2 = FullUUID(uuid2);
        return uuid1.ToUpper().CompareTo(uuid2.ToUpper()) == 0;
    }
    
    /// <summary>
    /// Sends a command to the coconut to set the amps
    /// </summary>
    /// <param name="state">The state you want to set the strain gauge to</param>
    public void SetWeightStreamControl(WeightControlState state) {
        // The control state is sent as one byte to the weight control characteristic, with the
        // write-with-response flag set to true.
        byte[] data = {(byte)state};
        
        BluetoothLEHardwareInterface.WriteCharacteristic(this.deviceName, FullUUID(weightServiceUUID), FullUUID(weightControlCharUUID), data, data.Length, true, null);
    }
    
    /// <summary>
    /// Turns on strain gauge on coconut
    /// </summary>
    public override void TurnOnStrainGauge()
    {
        // Production writes the weight control characteristic. Prototype sends a two-byte 'U'
        // command with 1 for on, and TurnOffStrainGauge sends it with 0.
        if(prod) {
            GameManager.bluetoothLogger.AddLog(this, "BT: turn on strain gauge", false);
            SetWeightStreamControl(WeightControlState.Normal);
        }
        else {
            GameManager.bluetoothLogger.AddLog(this, "BT: turn on raw strain gauge", false);
            PokeBytesToPlatform(new byte[] { (byte) 'U', 1 });
        }
    }

    /// <summary>
    /// Turns off strain gauge on coconut
    /// </summary>
    public override void TurnOffStrainGauge()
    {
        if(prod) {
            SetWeightStreamControl(WeightControlState.Off);
        }
        else {
            GameManager.bluetoothLogger.AddLog(this, "BT: turn off raw strain gauge", false);
            PokeBytesToPlatform(new byte[] { (byte) 'U', 0 });
        }
    }

    /// <summary>
    /// Tell the platform to write this data to the tag when it's next available
    /// </summary>
    /// <param name="blockId">The unique block ID to write</param>
    /// <param name="weight">The weight of the block</param>
    /// <param name="readWrite"></param>
    public override void TagWriteData(uint blockId, UInt16 weight, bool readWrite = true)
    {
        // Fixed 20-byte payload. Bytes 0-3 hold the block id and 4-5 the weight, both big-endian,
        // and byte 6 holds 1 or 0 for read-write. The rest stay zero. Id 258 with weight 500 gives
        // 00 00 01 02 01 F4 01 followed by zeros.
        byte[] data = new byte[20];
        byte[] blockIDbytes = BitConverter.GetBytes(blockId);
        byte[] weightbytes = BitConverter.GetBytes(weight);
        
        byte readWriteBytes = (byte)(readWrite ? 1 : 0);
        
        
        // exchange endianness properly
        if (BitConverter.IsLittleEndian) {
            Array.Reverse(blockIDbytes);
            Array.Reverse(weightbytes);
        }
        
        for (int i = 0; i < 4; i++) 
           data[i] = blockIDbytes[i];
        
        for (int i = 0; i < 2; i++) 
            data[i + 4] = weightbytes[i];
        
        data[6] = readWriteBytes;

        GameManager.bluetoothLogger.AddLog(this, "readWrite:" + readWrite + " " + BitConverter.ToString(data), false);
        
        // Written without response. The callback only logs what the plugin returns.
        BluetoothLEHardwareInterface.WriteCharacteristic(this.deviceName, FullUUID(nfcServiceUUID), FullUUID(writeTagUUID), data, data.Length, false, (res) => {
            GameManager.bluetoothLogger.AddLog(this, "tag write success: " + res); // log weird system char response
        });
    }

    /// <summary>
    /// The state is written as one byte to the tag-write flag characteristic of the NFC service.
    /// </summary>
    public override void TagWriteControl(TagWriteControlState state) {
        byte[] data = {(byte)state};
        
        BluetoothLEHardwareInterface.WriteCharacteristic(this.deviceName, FullUUID(nfcServiceUUID), FullUUID(writeTagFlagUUID), data, data.Length, false, (res) => {
            GameManager.bluetoothLogger.AddLog(this, "BT: TagWriteControl written successfully " + res); // log weird system char response
        });

    }

    /// <summary>
    /// Writes one byte to the system receive characteristic. The power-down methods use it to send
    /// their command codes.
    /// </summary>
    public void SetSystem(byte dataType)
    {
        byte[] data = {dataType};
        
        BluetoothLEHardwareInterface.WriteCharacteristic(this.deviceName, FullUUID(systemServiceUUID), FullUUID(systemRecieveCharUUID), data, data.Length, true, null);
    }

    /// <summary>
    /// Tells the platform to power down elegantly
    /// </summary>
    public override void PowerDownPlatformElegantly()
    {
        // Only production hardware has the system characteristic. On prototype this only logs an
        // error.
        if(prod) {
            SetSystem(254);
        } else {
            GameManager.bluetoothLogger.AddError(this, "BT: PowerDownPlatformElegantly doesn't exist for prototype hardware");
        }
    }

    /// <summary>
    /// Tells the platform to power down immediatly
    /// </summary>
    public override void PowerDownPlatformEmergency()
    {
        if(prod) {
            SetSystem(255);
        } else {
            GameManager.bluetoothLogger.AddError(this, "BT: PowerDownPlatformEmergency doesn't exist for prototype hardware");
        }
    }

    /// <summary>
    /// Sends a ping to the platform: an easy way to check a data connection is alive
    /// </summary>
    public override void Ping()
    {
        // Ping exists only on prototype hardware. There it writes one 'S' byte to the first device
        // in the plugin's discovered list, on the TX characteristic found during discovery.
        if(prod) {
            GameManager.bluetoothLogger.AddError(this, "BT: Ping doesn't exist for production hardware");
        } else {
            GameManager.bluetoothLogger.AddLog(this, "BT: Ping!", false);
            
            string allDevs = String.Empty;
            
            // Lists every discovered device in the log before sending, so the target can be seen
            // in the log.
            foreach(string dev in bluetoothDeviceScript.DiscoveredDeviceList)
                allDevs += " " + dev;
            
            GameManager.bluetoothLogger.AddLog(this, "BT: devices: " + allDevs);
            
            byte[] data = {(byte)'S'};
            
            BluetoothLEHardwareInterface.WriteCharacteristic(busDevice: this.bluetoothDeviceScript.DiscoveredDeviceList[0], serviceUUID: this.actualServiceUUID, characteristicUUID: this.actualTXcharacteristicUUID, data: data, length: data.Length, withResponse: false, action: null); 
        }
    }
    
    /// <summary>
    /// Runs any self-tests for a proper platform connection
    /// </summary>
    public void TestConnection()
    {
        // send a couple of pings here before declaring success
        testedConnection = false;
        
        // Clears testedConnection and pings. The flag becomes true only when RecievedData handles
        // the reply carrying opcode 83.
        Ping();
    }

    /// <summary>
    /// Sends a byte to the coconut to test sending data
    /// </summary>
    /// <param name="b">The byte of data to send to the coconut</param>
    void PokeByteToPlatform(byte b)
    {
        if(prod) GameManager.bluetoothLogger.AddError(this, "poking byte, but prod");
         
        // Writes are skipped in the editor. Production mode is logged as an error but the write
        // still proceeds.
        if (!Application.isEditor) {
            byte[] data = {b};
            
            BluetoothLEHardwareInterface.WriteCharacteristic(busDevice: this.bluetoothDeviceScript.DiscoveredDeviceList[0], serviceUUID: this.actualServiceUUID, characteristicUUID: this.actualTXcharacteristicUUID, data: data, length: data.Length, withResponse: false, action: null);   
        }
    }
    
    /// <summary>
    /// Sends a byte[] of data to the coconut to test sending data
    /// </summary>
    /// <param name="data">An array of data to send to the coconut.</param>
    void PokeBytesToPlatform(byte[] data)
    {
        if(prod) GameManager.bluetoothLogger.AddError(this, "poking byte, but prod");
         
        // Same target as PokeByteToPlatform: the first discovered device and the prototype TX
        // characteristic, written without response.
        if (!Application.isEditor) {
            BluetoothLEHardwareInterface.WriteCharacteristic(
                busDevice: this.bluetoothDeviceScript.DiscoveredDeviceList[0], 
                serviceUUID: this.actualServiceUUID, 
                characteristicUUID: this.actualTXcharacteristicUUID, 
                data: data, 
                length: data.Length, 
                withResponse: false, 
                action: null);   
        }
    }

    #endregion
    #region FIRMWARE UPDATE
    /// <summary>
    /// Both firmware assets must be assigned, since their bytes are read here. The update runs with
    /// this component as its coroutine context and targets deviceName.
    /// </summary>
    public void StartDFU() {
        GameManager.bluetoothLogger.AddLog(this, "StartDFU", false);
        DeviceFirmwareUpdateService firmwareUpdateService = new DeviceFirmwareUpdateService(new DeviceFirmwareUpdateService.Configuration(){
            DebugCallback = GameManager.bluetoothLogger.AddSimpleLine,
            initData = firmwareInitData.bytes,
            firmwareData = firmwareData.bytes,
            coroutineCtx = this,
            bluetoothDeviceScript = this.bluetoothDeviceScript
        });
        GameManager.bluetoothLogger.AddLog(this, "firmwareUpdateService: " + firmwareUpdateService );
        GameManager.bluetoothLogger.AddLog(this, "deviceName: " + this.deviceName );

        firmwareUpdateService.StartFirmwareUpdate(this.deviceName);
    }
    #endregion
    
    #region DEVICE INFO

    /// <summary>
    /// Shared by the read chain below. A second GetDeviceInfo call before the first finishes
    /// replaces both fields.
    /// </summary>
    private Action<DeviceInfo> deviceInfoCallback;
    private DeviceInfo deviceInfo;
    
    /// <summary>
    /// Starts a chain of reads on the standard Device Information service. Each callback stores one
    /// UTF-8 string and starts the next read, and the caller's callback fires only after the last
    /// read, the software revision, completes.
    /// </summary>
    public override void GetDeviceInfo(Action<DeviceInfo> callback)
    {
        GameManager.bluetoothLogger.AddLog(this, "BluetoothLEHardwareInterface.ReadCharacteristic(deviceName, \"180A\", \"2A29\", ManufacturerNameCallback);");
        this.deviceInfoCallback = callback;
        this.deviceInfo = new DeviceInfo();
        BluetoothLEHardwareInterface.ReadCharacteristic(this.deviceName, "180A", "2A29", ManufacturerNameCallback);
    }
    
    private void ManufacturerNameCallback(string id, byte[] data)
    {
        GameManager.bluetoothLogger.AddLog(this, "ManufacturerNameCallback");
        this.deviceInfo.manufacturer = Encoding.UTF8.GetString(data);
        BluetoothLEHardwareInterface.ReadCharacteristic(this.deviceName, "180A", "2A24", ModelNumberCallback);
    }

    private void ModelNumberCallback(string id, byte[] data)
    {
        GameManager.bluetoothLogger.AddLog(this, "ModelNumberCallback");
        this.deviceInfo.modelNumber = Encoding.UTF8.GetString(data);
        BluetoothLEHardwareInterface.ReadCharacteristic(this.deviceName, "180A", "2A25", SerialNumberCallback);
    }
    
    private void SerialNumberCallback(string id, byte[] data) {
        GameManager.bluetoothLogger.AddLog(this, "SerialNumberCallback");
        this.deviceInfo.serialNumber = Encoding.UTF8.GetString(data);
        BluetoothLEHardwareInterface.ReadCharacteristic(this.deviceName, "180A", "2A27", HardwareRevisionCallback);
    }

    private void HardwareRevisionCallback(string id, byte[] data)
    {
        GameManager.bluetoothLogger.AddLog(this, "HardwareRevisionCallback");
        this.deviceInfo.hardwareRevision = Encoding.UTF8.GetString(data);
        BluetoothLEHardwareInterface.ReadCharacteristic(this.deviceName, "180A", "2A26", FirmwareRevisionCallback);
    }
    
    private void FirmwareRevisionCallback(string id, byte[] data)
    {
        GameManager.bluetoothLogger.AddLog(this, "FirmwareRevisionCallback");
        this.deviceInfo.firmwareRevision = Encoding.UTF8.GetString(data);
        BluetoothLEHardwareInterface.ReadCharacteristic(this.deviceName, "180A", "2A28", SoftwareRevisionCallback);
    }
    
    private void SoftwareRevisionCallback(string id, byte[] data)
    {
        GameManager.bluetoothLogger.AddLog(this, "SoftwareRevisionCallback");
        this.deviceInfo.softwareRevision = Encoding.UTF8.GetString(data);
        // Hands back the filled object. If any read in the chain never calls back, this point is
        // never reached.
        this.deviceInfoCallback(deviceInfo);
    }

    #endregion

    /// <summary>
    /// Collects log events in memory. Each entry records the message, the stack trace and, when a
    /// manager is given, a snapshot of its connection state.
    /// </summary>
    [Serializable]
    public class BluetoothManagerLogger
    {
        /// <summary>
        /// Filled from the queue only when a log is exported, so JsonUtility has a serializable
        /// list to write.
        /// </summary>
        public List<Event> events = new List<Event>();
        
        /// <summary>
        /// Holds the live log. AddToQueue drops the oldest entries once it exceeds maxEvents.
        /// </summary>
        Queue<Event> eventQueue = new Queue<Event>();
        int maxEvents = 500; // turn this down for release builds
        
        [Serializable]
        public class Event {
            public string stackTrace;
            public bool isError;
            public string description;

            // A badass snapshot of the bluetooth manager as it was when we logged something
            public bool foundBlockPresentedChar;
            public bool foundWeightStreamChar;
            public bool foundWeightControlChar;

            public bool testedConnection;

            public string deviceName;
            public bool foundTXcharacteristic;
            public bool foundRXcharacteristic;
                                    
            /// <summary>
            /// The list is copied when the event is created, but its entries are the same
            /// DiscoveredDevice objects, so later rssi updates show in older snapshots.
            /// </summary>
            public List<DiscoveredDevice> devicesFound;
            public ConnectionStage connectionStage;
        }
        
        public void AddToQueue(Event e)
        {
            // After adding, entries are dropped from the front until at most maxEvents remain.
            // With 500, the 501st event removes the first.
            eventQueue.Enqueue(e);
            
            while (eventQueue.Count > maxEvents) eventQueue.Dequeue();
        }
        
        public void ClearLog()
        {
            eventQueue.Clear();
        }
        
        /// <summary>
        /// Joins all arguments with String.Concat, where null parts become empty text, and logs the
        /// result as a non-error event.
        /// </summary>
        public void AddLog(BluetoothManagerBoth trackState, params object[] texts) { 
            string message = String.Concat(texts);
            AddLog(trackState, message);
        }

        public void AddLog(BluetoothManagerBoth trackState, string _description = "", bool _isError = false)
        {
            Event entry;
            
            // Without a manager, only the message and stack trace are stored. The state fields
            // keep their defaults.
            if (trackState == null) {
                entry = new Event() {
                    stackTrace = Environment.StackTrace,
                    isError = _isError,
                    description = _description
                };   
            } else {
                // Snapshots the manager's flags, device name, stage and device list at the moment
                // of logging.
                entry = new Event() {
                    stackTrace = Environment.StackTrace,
                    isError = _isError,
                    description = _description,
                    foundBlockPresentedChar = trackState.foundBlockPresentedChar,
                    foundWeightStreamChar = trackState.foundWeightStreamChar,
                    foundWeightControlChar = trackState.foundWeightControlChar,
                    testedConnection = trackState.testedConnection,
                    deviceName = trackState.deviceName,
                    devicesFound = new List<DiscoveredDevice>(trackState.devicesFound), // make sure we copy all the values we have to store
                    connectionStage = trackState.connectionStage
                };           
            }
            
            AddToQueue(entry);
        }
        
        public void AddSimpleLine(string _description)
        {
            AddToQueue(new Event() {
                stackTrace = Environment.StackTrace,
                isError = false,
                description = _description
            });
        }
        
        /// <summary>
        /// Same as the string overload but joins its arguments first. No state snapshot is taken.
        /// </summary>
        public void AddSimpleLine(params object[] texts) { 
            string message = String.Concat(texts);
            AddToQueue(new Event() {
                stackTrace = Environment.StackTrace,
                isError = false,
                description = message
            });
        }
        
        /// <summary>
        /// Both AddError overloads go through AddLog with the error flag set, so errors share the
        /// same snapshot and queue limit.
        /// </summary>
        public void AddError(BluetoothManagerBoth trackState, string _description = "")
        {
            AddLog(trackState, _description, true);
        }
        
        public void AddError(BluetoothManagerBoth trackState, params object[] texts) { 
            string message = String.Concat(texts);
            AddLog(trackState, message, true);	
        }
        
        public string GetCurrentLogJSON()
        {
            // Copies the queue in oldest-first order into the public list, which is what gets
            // serialized.
            events = new List<Event>(eventQueue);
            
            // Pretty-prints the JSON only in debug builds.
            return JsonUtility.ToJson(this, Debug.isDebugBuild);
        }
        
        /// <summary>
        /// Plain-text export: one line per event, prefixed with ERROR: for errors.
        /// </summary>
        public string GetCurrentLogDecriptionsOnly()
        {
            events = new List<Event>(eventQueue);
            
            string logDump = String.Empty;
            foreach(Event le in events) {
                logDump += (le.isError) ? "ERROR: " : String.Empty;
                logDump += le.description + "\n";
            }
            
            return logDump;
        }

		/// <summary>
		/// Copies a stream in 4096-byte chunks until Read returns 0, writing only the bytes each
		/// read returned.
		/// </summary>
		public static void CopyTo(Stream src, Stream dest) {
			byte[] bytes = new byte[4096];
			
			int cnt;
			
			while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0) {
				dest.Write(bytes, 0, cnt);
			}
		}
		
        /// <summary>
        /// Produces the JSON log compressed with gzip and encoded as Base64 text, and also writes
        /// the raw JSON to the info log.
        /// </summary>
        public string GetBase64ZippedJSON()
        {
            string rawLog = GetCurrentLogJSON();
            
            Logging.LogInfo(rawLog);
            
            byte[] rawBytes = System.Text.Encoding.UTF8.GetBytes(rawLog);
            
			
			using (MemoryStream source = new MemoryStream(rawBytes)) {
				using (MemoryStream destination = new MemoryStream()) {
					// The gzip stream must be disposed before the destination is read, so its
					// final compressed bytes are written. That is why ToArray comes after this
					// block closes.
					using (GZipStream gzip = new GZipStream(destination, Unity.IO.Compression.CompressionMode.Compress))
					{
						CopyTo(source, gzip);
					}
					// ToArray returns every compressed byte written to the memory stream, and
					// Base64 makes them safe to carry as text.
					return Convert.ToBase64String(destination.ToArray());
				}
			}
        }
    }
}
