/*
 * Lets lobby displays follow presence changes. Each callback is stored under a serial returned for
 * later removal, and each presence update runs the base handling before calling every stored
 * callback.
 */
using System.Collections.Generic;

using RentaBex.PlayReal.Plugin.Network;
using RentaBex.PlayReal.Plugin.Manager.Persistence;

using com.zenmerix.async;


public class PlayerPresenceLobbyMonitor : PlayerPresenceMonitor {

	// the serial of the last registered display
	int displaysSerialGen;
	// dictionary of display callbacks
	Dictionary<int,System.Action> displays;


	public PlayerPresenceLobbyMonitor(ServerConnection sConnection, Persistence persistence) : base(sConnection, persistence) {
		displaysSerialGen = 0;
		displays = new Dictionary<int, System.Action>();
	}

	public override void Register() {
		base.Register();
	}

	public override void Dispose(bool unregisterAllMonitoredPlayer = false) {
		base.Dispose(unregisterAllMonitoredPlayer);
	}


	/// <summary>
	/// Serials start at 1 and only grow, so a removed display's serial is not handed out again.
	/// </summary>
	public int RegisterDisplay(System.Action updateDisplayCallback) {
		++displaysSerialGen;
		displays.Add(displaysSerialGen, updateDisplayCallback);
		return displaysSerialGen;
	}

	/// <summary>
	/// An unknown serial is ignored.
	/// </summary>
	public void DeregisterDisplay(int displaySerial) {
		displays.Remove(displaySerial);
	}
	
	protected override void ServerConnection_PlayerPresenceUpdate(AsyncBuddyPresencePartialUpdateRequest updateReq) {
		base.ServerConnection_PlayerPresenceUpdate(updateReq);
		// Callbacks must not register or deregister displays, since changing the dictionary during
		// this loop throws.
		foreach (int k in displays.Keys) {
			displays[k]();
		}
	}

}
