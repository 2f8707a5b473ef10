// Stand-ins for the small Unity modules the game imports: Analytics (records each event and prints one line),
// Serialization (FormerlySerializedAs), Assertions, SocialPlatforms.Impl (imported only).
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// CustomEvent records and logs every event and answers Ok even when enabled is false, where
    /// Unity's analytics would report it as disabled.
    /// </summary>
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
    public static class Analytics
    {
        /// <summary>Every custom event sent, in order.</summary>
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();
        public static bool enabled { get; set; } = true;
        public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, new Dictionary<string, object>()); }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, eventData));
            var parts = new List<string>();
            if (eventData != null) foreach (var kv in eventData) parts.Add(kv.Key + "=" + kv.Value);
            Debug.Log("[Analytics] " + customEventName + " " + string.Join(", ", parts));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(message + " " + userMessage) { } }
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) throw new AssertionException("Value was True", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || (value is Object o && !o)) throw new AssertionException("Value was Null", message); }
        public static void IsNull(object value, string message = null) { if (value != null && !(value is Object o && !o)) throw new AssertionException("Value was not Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) throw new AssertionException("Values are not equal", message); }
        public static void AreNotEqual<T>(T expected, T actual, string message = null) { if (EqualityComparer<T>.Default.Equals(expected, actual)) throw new AssertionException("Values are equal", message); }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    // the namespace must hold a type to exist; the game only imports it
    public class UserProfile { public string userName { get; set; } = ""; }
}
