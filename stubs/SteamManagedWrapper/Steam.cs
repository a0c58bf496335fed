/*
 * Stand-in for SteamManagedWrapper, the wrapper of the Steam client library (a store and sign-in
 * service). There is no Steam client here: the gamepad text dialog is never shown, and Shutdown has
 * nothing to release.
 */
using System;

namespace SteamManagedWrapper
{
    public static class Steam
    {
        /// <summary>
        /// Would show Steam's gamepad text entry; returns false, as no dialog is shown.
        /// </summary>
        public static bool OpenGamepadInputDialog(string description, uint maxLength, Action<string> textReturned)
        {
            return false;
        }

        public static void Shutdown()
        {
        }
    }
}
