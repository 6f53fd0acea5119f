/*
 * Tracks which players the server reports as present or absent. Call Register to receive partial
 * presence updates, StartMonitoring to subscribe to the presence service, and AddToMonitorList to
 * name the players. Each update moves ids between two disjoint sets and then raises
 * PresenceUpdated. Dispose undoes the subscriptions and empties both sets.
 */
using System;
using System.Collections.Generic;

using RentaBex.PlayReal;
using RentaBex.PlayReal.Plugin.Manager.Persistence;
using RentaBex.PlayReal.Plugin.Network;

using com.zenmerix.async;

public class PlayerPresenceMonitor
{
    public Action PresenceUpdated;

    /// <summary>
    /// present and absent never share an id, because each update removes the id from the opposite
    /// set.
    /// </summary>
    protected HashSet<Int32> present;
    protected HashSet<Int32> absent;

    protected ServerConnection sConn;
    protected Persistence persistence;

    public PlayerPresenceMonitor(ServerConnection sConnection, Persistence persistence)
    {
        this.present = new HashSet<Int32>();
        this.absent = new HashSet<Int32>();
        this.sConn = sConnection;
        this.persistence = persistence;
    }

    public virtual void Register()
    {
        this.sConn.AsyncBuddyPresencePartialUpdateEvent += this.ServerConnection_PlayerPresenceUpdate;
    }
                
    public virtual void StartMonitoring()
	{
		sConn.SubscribePresenceServiceRequest();
	}

	public virtual void AddToMonitorList(List<Int32> players)
	{
        sConn.RegisterPresenceRequest(players);
	}

    /// <summary>
    /// Only ids that have appeared in an update are unregistered. Ids passed to AddToMonitorList
    /// but never reported stay registered.
    /// </summary>
    public virtual void Dispose(bool unregisterAllMonitoredPlayer = false)
    {
        if (unregisterAllMonitoredPlayer)
        {
            List<Int32> allPlayer = new List<Int32>(present);
            allPlayer.AddRange(absent);
            this.sConn.UnregisterPresenceRequest(allPlayer);
        }
        
        this.sConn.AsyncBuddyPresencePartialUpdateEvent -= this.ServerConnection_PlayerPresenceUpdate;
        sConn.UnsubscribePresenceServiceRequest();

        this.present.Clear();
        this.absent.Clear();
    }

    protected virtual void ServerConnection_PlayerPresenceUpdate(AsyncBuddyPresencePartialUpdateRequest updateReq)
    {
        // Present ids are applied before absent ones, so an id listed in both lists of one update
        // ends up absent.
        UpdateWithPresent(updateReq.present);
        UpdateWithAbsent(updateReq.absent);

        // Listeners run after both sets are updated and can query a consistent state.
        if (this.PresenceUpdated != null)
        {
            this.PresenceUpdated();
        }

    }

    protected void UpdateWithPresent(List<Int32> newPresent)
    {
        foreach(Int32 p_dowId in newPresent)
        {
            this.present.Add(p_dowId);
            if (this.absent.Contains(p_dowId))
            {
                this.absent.Remove(p_dowId);
            }
        }
    }

    protected void UpdateWithAbsent(List<Int32> newAbsent)
    {
        foreach(Int32 a_dowId in newAbsent)
        {
            this.absent.Add(a_dowId);
            if (this.present.Contains(a_dowId))
            {
                this.present.Remove(a_dowId);
            }
        }
    }

    public virtual bool IsPlayerPresent(Int32 dowId)
    {
        // Ids never reported count as not present.
        return present.Contains(dowId);
    }

    public virtual Int32 GetPlayerPresenceState(Int32 dowId)
    {
        // Id 0 is always given state 3, the same as a present player. Any other id not in present,
        // whether absent or unknown, gets 1.
        if (dowId == 0)
            return 3;
        else if (this.present.Contains(dowId))
        {
            return 3;
        }
        else
        {
            return 1;
        }

    }
}
