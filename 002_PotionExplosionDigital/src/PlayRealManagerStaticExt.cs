/*
 * Tears down the server manager's state: it clears the connected player and session, disconnects
 * and disposes the connection, and nulls the singleton.
 */
using UnityEngine;

using RentaBex.PlayReal;
using RentaBex.PlayReal.Plugin.Manager;

public static class PlayRealManagerStaticExt
{
    public static void ClearAndPrepareForReload()
    {
        if (PlayRealManager.Instance != null)
        {
            PlayRealManager.Instance.Persistence.ConnectedPlayer = null;
            PlayRealManager.Instance.Persistence.Session = null;
            // Disconnect runs before Dispose so the connection is closed while the object is still
            // usable.
            PlayRealManager.Instance.ServerConnection.Disconnect();
            PlayRealManager.Instance.ServerConnection.Dispose();
            PlayRealManager.Instance = null;
        }
    }
}
