/*
 * Holds a local copy of the player's buddy list and relays buddy changes from the server
 * connection. Init subscribes to the two buddy events and requests the list. The content handler
 * replaces the cached list that BuddyListCount, BuddyList and IsBuddy read. Removing a buddy
 * re-requests the whole list, but adding one only raises BuddyStateChanged and leaves the cache as
 * it is.
 */
using System;
using System.Collections.Generic;
using RentaBex.Common.Plugin.Manager.Event;
using RentaBex.PlayReal.Plugin.Logic;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;
using com.zenmerix;
using com.zenmerix.async;

namespace PotionExplosionDigital.Nordadex.PlayReal
{
	public class PEXLobbyPlayersNetworkLogic : LogicBase, IDisposable
	{

		public PEXLobbyPlayersNetworkLogic(ServerConnection serverConnection, Persistence persistence) 
			: base(serverConnection, persistence) {
			// Starts empty so the count and IsBuddy work before the server's list arrives.
			buddyList = new List<Player>();
		}

		private List<Player> buddyList;
		private List<SmallPlayer> onlinePlayersList;

		public int BuddyListCount
		{
			get {
				return buddyList.Count;
			}
		}

		public IEnumerator<Player> BuddyList
		{
			get {
				return buddyList.GetEnumerator();
			}
		}

		public event Action<List<Player>> BuddyListReceived;
		public event Action<Player> BuddyStateChanged;

		#region Public Methods

		/// <summary>
		/// There is no registration guard here, so each call adds another pair of handlers; calls
		/// should be matched one-to-one with Dispose.
		/// </summary>
		public void Init ()
		{
			ServerConnection.AsyncBuddyListContentEvent += ServerConnection_AsyncBuddyListContentEvent;
			ServerConnection.AsyncBuddyAddedEvent += ServerConnection_AsyncBuddyAddedEvent;
			ServerConnection.AsyncBuddyListRequest();
		}

		#endregion

		#region Server functions callbacks

		void ServerConnection_AsyncBuddyListContentEvent (com.zenmerix.async.AsyncBuddyListContentRequest bReq)
		{
			// Replaces the cache with a new list built from the received buddies.
			buddyList = new List<Player>(bReq.buddies.player);
			if(BuddyListReceived != null)
				BuddyListReceived(buddyList);
		}
		
		void ServerConnection_AsyncBuddyAddedEvent (com.zenmerix.async.AsyncBuddyAddedRequest asyncBuddyAddedRequest)
		{
			if(BuddyStateChanged != null)
				BuddyStateChanged(asyncBuddyAddedRequest.added_buddy);
		}

		#endregion



		#region IDisposable Members

		public void Dispose ()
		{
			ServerConnection.AsyncBuddyListContentEvent -= ServerConnection_AsyncBuddyListContentEvent;
			ServerConnection.AsyncBuddyAddedEvent -= ServerConnection_AsyncBuddyAddedEvent;
		}

		#endregion


		public void AddBuddy (int playerDoWId)
		{
			ServerConnection.AddBuddy(playerDoWId);
		}

		/// <summary>
		/// Matches on w_w_w_id against the last list received, so a buddy added since then is not
		/// found until the list is fetched again.
		/// </summary>
		public bool IsBuddy(int playerDoWId) {
			return buddyList.FindIndex(p => {return p.w_w_w_id == playerDoWId;}) != -1;
		}

		public void RemoveBuddy (int playerDoWId)
		{
			ServerConnection.RemoveBuddy(playerDoWId);
			ServerConnection.AsyncBuddyListRequest();
		}
	}
}
