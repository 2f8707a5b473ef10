// Stand-ins for small third-party plugins the game calls:
// - Fabric.Crashlytics: records what it is given and the exceptions Unity logs, and prints one line; Crash() throws
//   as the real one crashes.
// - Unity.IO.Compression: the old gzip port, handed on to System.IO.Compression.
// - UnitySpineImporter: SkinController with its slot objects (imported Spine skeletons).
// - NoodlePermissionGranter: Android runtime permissions; on this host every permission is granted.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static readonly List<string> Logged = new List<string>();
        static Crashlytics()
        {
            Application.logMessageReceived += (condition, stackTrace, type) => { if (type == LogType.Exception) RecordCustomException("logged", condition, stackTrace); };
        }
        public static void Log(string message) { Logged.Add(message); Debug.Log("[Crashlytics] " + message); }
        public static void RecordCustomException(string name, string reason, string stackTraceString)
        {
            Logged.Add(name + ": " + reason);
            Debug.Log("[Crashlytics] exception " + name + ": " + reason);
        }
        public static void Crash() { Log("Crash()"); throw new InvalidOperationException("Crashlytics.Crash()"); }
    }
}

namespace Unity.IO.Compression
{
    public enum CompressionMode { Decompress, Compress }
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : base(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress) { }
    }
}

namespace UnitySpineImporter
{
    public class Slot { public string name; public GameObject gameObject; }
    public class SkinController : MonoBehaviour
    {
        public Slot[] slots = new Slot[0];
    }
}

public class NoodlePermissionGranter : MonoBehaviour
{
    public enum NoodleAndroidPermission { ACCESS_COARSE_LOCATION, BLUETOOTH, BLUETOOTH_ADMIN }
    public static Action<bool> PermissionRequestCallback;
    public static bool CheckPermission(NoodleAndroidPermission permission) { return true; }
    public static bool CheckLocationEnabled() { return true; }
    public static void GrantPermission(NoodleAndroidPermission permission) { PermissionRequestCallback?.Invoke(true); }
    public static void EnableLocation() { }
}
