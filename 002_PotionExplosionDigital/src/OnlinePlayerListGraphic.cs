/*
 * Keeps a scrollable list of online-player slots in step with successive arrays of player info,
 * and reuses slot objects. The first LoadOnlinePlayersList call instantiates one slot per entry.
 * Later calls match entries by playerDoWId, update known slots in place, give the slots of
 * departed players to newcomers, and hide and pool the rest. A slot is instantiated only when the
 * pool is empty. Slots receive data through their PlayerInfos property, and a slot's
 * ChangeBuddyStateRequest is forwarded as AddBuddyRequest with the player's id.
 */
using System;
using System.Collections.Generic;
using PEX.Extentions;
using UnityEngine;

// ReSharper disable InvertIf

public class OnlinePlayerListGraphic : MonoBehaviour
{
    /// <summary>
    /// Serialized references; slotRef is the template cloned for each new slot.
    /// </summary>
    [Serializable]
    public class UI
    {
        public RectTransform scrollContent;
        public RectTransform slotRef;


    }

    public UI ui;

    /// <summary>
    /// Maps each playerDoWId to its slot; it is null until the first load, which separates a first
    /// load from a refresh.
    /// </summary>
    Dictionary<int,PlayerSlotDescriptionGraphic> loadedSlots;
    /// <summary>
    /// Hidden slots kept for reuse; each refresh caps the pool at 10.
    /// </summary>
    private List<PlayerSlotDescriptionGraphic>inactiveSlots;
    public event Action<int> AddBuddyRequest;

    public void LoadOnlinePlayersList(PlayerGraphicInfo[] onlinePlayers)
    {
        if(loadedSlots == null)
        {
            loadedSlots = new Dictionary<int, PlayerSlotDescriptionGraphic>();
            inactiveSlots = new List<PlayerSlotDescriptionGraphic>();
            loadOnlinePlayersFirstTime(onlinePlayers);
        }
        else
        {
            loadOnlinePlayersDelta(onlinePlayers);
        }
        // Each slot gets a fixed 200 units of height, e.g. 3 slots give 600 and an empty list
        // gives 0.
        ui.scrollContent.sizeDelta = new Vector2(ui.scrollContent.sizeDelta.x,200 * loadedSlots.Count);
    }

    private void loadOnlinePlayersFirstTime(PlayerGraphicInfo[] onlinePlayers)
    {
        for (int i = 0; i < onlinePlayers.Length; i++)
        {
            instantiateNewSlot(i, onlinePlayers[i]);
        }
    }

    private void loadOnlinePlayersDelta(PlayerGraphicInfo[] onlinePlayers)
    {
        // addedDownloadedInfos holds ids still present; newPlayers holds the array indices of
        // unknown ids.
        HashSet<int> addedDownloadedInfos = new HashSet<int>();
        List<int> newPlayers = new List<int>();
        for (int index = 0; index < onlinePlayers.Length; index++)
        {
            PlayerSlotDescriptionGraphic newOnlinePlayerSlot;
            if (loadedSlots.TryGetValue(onlinePlayers[index].playerDoWId,out newOnlinePlayerSlot))
            {
                // known player: update the existing slot
                newOnlinePlayerSlot.PlayerInfos = onlinePlayers[index];
                newOnlinePlayerSlot.SlotIndex = index;
                addedDownloadedInfos.Add(onlinePlayers[index].playerDoWId);
            }
            else
            {
                // new player
                newPlayers.Add(index);
            }
        }
        // Removed ids are the loaded ids minus the present ones. The copy lets loadedSlots change
        // inside the loop.
        HashSet<int> deltaRemovedPlayers = new HashSet<int>(loadedSlots.Keys);
        deltaRemovedPlayers.ExceptWith(addedDownloadedInfos);
        foreach (int removedPlayerId in deltaRemovedPlayers)
        {
            PlayerSlotDescriptionGraphic removedPlayerSlot = loadedSlots[removedPlayerId];
            loadedSlots.Remove(removedPlayerId);
            // recycle the slot of a removed player
            if (newPlayers.Count > 0)
            {
                // The freed slot takes a newcomer's data and index; it is not hidden, so it stays
                // in use.
                int cachedSlotData = newPlayers.GetAndRemoveLast();
                removedPlayerSlot.PlayerInfos = onlinePlayers[cachedSlotData];
                removedPlayerSlot.SlotIndex = cachedSlotData;
                loadedSlots[onlinePlayers[cachedSlotData].playerDoWId] = removedPlayerSlot;
            }
            else
            {
                inactiveSlots.Add(removedPlayerSlot);
                removedPlayerSlot.gameObject.SetActive(false);
            }
        }
        // Remaining newcomers reactivate pooled slots first and are instantiated only when the
        // pool is empty.
        if (newPlayers.Count > 0)
        {
            while (newPlayers.Count > 0)
            {
                if (inactiveSlots.Count > 0)
                {
                    PlayerSlotDescriptionGraphic cachedSlot = inactiveSlots.GetAndRemoveLast();
                    int cachedSlotData = newPlayers.GetAndRemoveLast();
                    cachedSlot.PlayerInfos = onlinePlayers[cachedSlotData];
                    cachedSlot.SlotIndex = cachedSlotData;
                    loadedSlots[onlinePlayers[cachedSlotData].playerDoWId] = cachedSlot;
                    cachedSlot.gameObject.SetActive(true);
                }
                else
                {
                    int cachedSlotData = newPlayers.GetAndRemoveLast();
                    instantiateNewSlot(cachedSlotData, onlinePlayers[cachedSlotData]);
                }
            }
        }
        // Destroys pooled slots beyond 10.
        while (inactiveSlots.Count > 10)
        {
            Destroy(inactiveSlots.GetAndRemoveLast().gameObject);
        }
    }

    /// <summary>
    /// Adding to loadedSlots throws on an id that is already loaded. The handler is attached once
    /// per instance, and pooled slots keep it. localScale is reset because SetParent keeps world
    /// scale.
    /// </summary>
    private PlayerSlotDescriptionGraphic instantiateNewSlot(int index, PlayerGraphicInfo pInfo)
        {
            RectTransform slot = Instantiate(ui.slotRef);
            PlayerSlotDescriptionGraphic slotDescription = slot.GetComponent<PlayerSlotDescriptionGraphic>();
            slotDescription.SlotIndex = index;
            slotDescription.PlayerInfos = pInfo;
            loadedSlots.Add(pInfo.playerDoWId,slotDescription);
            slotDescription.ChangeBuddyStateRequest += addBuddyRequest;
            slot.SetParent(ui.scrollContent);
            slot.localScale = Vector3.one;
            return slotDescription;
        }

    /// <summary>
    /// Forwards the request with the id from the slot's PlayerInfos; it does nothing when there are
    /// no subscribers.
    /// </summary>
    private void addBuddyRequest(PlayerSlotDescriptionGraphic suitor)
    {
        if (AddBuddyRequest != null)
        {
            AddBuddyRequest(suitor.PlayerInfos.playerDoWId);
        }
    }
}
