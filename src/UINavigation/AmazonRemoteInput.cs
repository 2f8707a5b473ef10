using UnityEngine;

namespace UINavigation
{
    /// <summary>
    /// Readies the Fire TV remote's keys for AmazonRemote: its Back key arrives as Escape and must
    /// reach the game instead of leaving the app.
    /// </summary>
    public static class AmazonRemoteInput
    {
        public static void Init()
        {
            Input.backButtonLeavesApp = false;
        }
    }
}
