/*
 * Keeps a scrollable list of buddy slots in step with successive arrays of player info, and reuses
 * slot objects between refreshes. The first LoadBuddyList call builds one slot per entry. Later
 * calls match entries by playerDoWId, update known slots in place, give the slots of departed
 * players to newcomers and hide the rest in a pool. A new slot is created only when no pooled slot
 * is left. Every slot is filled through loadSlotInfo, and slot events are forwarded as
 * RemoveBuddyRequest and SelectBuddyRequest with the player's id.
 */
using System;
using System.Collections.Generic;
using PEX.Extentions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
// ReSharper disable InvertIf

public class BuddyListGraphic : MonoBehaviour
{
    /// <summary>
    /// Serialized scene references; slotRef is the template cloned for every new slot.
    /// </summary>
    [Serializable]
    public class UI
    {
        public RectTransform scrollContent;
        public VerticalLayoutGroup scrollContentLayout;
        public RectTransform slotRef;
        /// <summary>
        /// Height of one slot; the content height is this times the loaded slot count, e.g. 5 slots
        /// at 80 gives 400.
        /// </summary>
        public float slotPreferredHeight;
        public TextMeshProUGUI noBuddyLabel;
    }

    public UI ui;

    /// <summary>
    /// Maps each shown player's playerDoWId to its slot; it stays null until the first load, which
    /// is how LoadBuddyList tells a first load from a refresh.
    /// </summary>
    Dictionary<int,PlayerSlotDescriptionGraphic> loadedSlots;
    /// <summary>
    /// Hidden slots kept for reuse; each refresh trims the pool to at most 10.
    /// </summary>
    private List<PlayerSlotDescriptionGraphic>inactiveSlots;
    public event Action<int> RemoveBuddyRequest;
    public event Action<int, PlayerSlotDescriptionGraphic> SelectBuddyRequest;

    /// <summary>
    /// Ids in notSelectable get CanBeSelected false; a null set leaves every slot selectable.
    /// </summary>
    public void LoadBuddyList(PlayerGraphicInfo[] buddyList, HashSet<int> notSelectable = null)
    {
        if(loadedSlots == null)
        {
            loadedSlots = new Dictionary<int, PlayerSlotDescriptionGraphic>();
            inactiveSlots = new List<PlayerSlotDescriptionGraphic>();
            loadBuddyListFirstTime(buddyList, notSelectable);
        }
        else
        {
            loadBuddyListDelta(buddyList, notSelectable);
        }
        // The label shows only for an empty list, and the layout stretches its children only while
        // the label is visible.
        ui.noBuddyLabel.gameObject.SetActive(loadedSlots.Count == 0);
        ui.scrollContentLayout.childForceExpandHeight = ui.noBuddyLabel.gameObject.activeSelf;
        bool anyOnlinePlayers = loadedSlots.Count > 0;
        // With players, anchorMin becomes (0,1) and the height is set explicitly; with none,
        // anchorMin becomes (0,0) and sizeDelta.y becomes 0, so the height follows the anchor
        // span.
        ui.scrollContent.anchorMin = anyOnlinePlayers ? Vector2.up : Vector2.zero;
        ui.scrollContent.sizeDelta = new Vector2(ui.scrollContent.sizeDelta.x, anyOnlinePlayers ? ui.slotPreferredHeight * loadedSlots.Count : 0f);
    }

    private void loadBuddyListFirstTime(PlayerGraphicInfo[] onlinePlayers, HashSet<int> notSelectable = null)
    {
        // Each slot index equals the entry's position in the array.
        for (int i = 0; i < onlinePlayers.Length; i++)
        {
            PlayerSlotDescriptionGraphic newSlot = instantiateNewSlot(i, onlinePlayers[i],notSelectable);
        }
    }

    private void loadBuddyListDelta(PlayerGraphicInfo[] onlinePlayers, HashSet<int> notSelectable = null)
    {
        // addedDownloadedInfos collects ids that are still present; newPlayers holds the array
        // indices of unknown ids.
        HashSet<int> addedDownloadedInfos = new HashSet<int>();
        List<int> newPlayers = new List<int>();
        for (int index = 0; index < onlinePlayers.Length; index++)
        {
            PlayerSlotDescriptionGraphic newOnlinePlayerSlot = null;
            if (loadedSlots.TryGetValue(onlinePlayers[index].playerDoWId,out newOnlinePlayerSlot))
            {
                // known player: update the existing slot
                loadSlotInfo(newOnlinePlayerSlot, onlinePlayers[index],notSelectable);
                newOnlinePlayerSlot.SlotIndex = index;
                addedDownloadedInfos.Add(onlinePlayers[index].playerDoWId);
            }
            else
            {
                // new player
                newPlayers.Add(index);
            }
        }
        // Works on a copy of the keys so loadedSlots can shrink inside the loop. Example: loaded
        // {1,2,3} and incoming [2,4] updates 2, queues index 1 for player 4, and removes {1,3};
        // one freed slot goes to player 4 and the other is pooled.
        HashSet<int> deltaRemovedPlayers = new HashSet<int>(loadedSlots.Keys);
        deltaRemovedPlayers.ExceptWith(addedDownloadedInfos);
        foreach (int removedPlayerId in deltaRemovedPlayers)
        {
            PlayerSlotDescriptionGraphic removedPlayerSlot = loadedSlots[removedPlayerId];
            loadedSlots.Remove(removedPlayerId);
            // Resets the coat of arms before the slot is reused or hidden.
            removedPlayerSlot.LoadCustomCoatOfArms(CoatOfArms.placeholder,string.Empty,string.Empty);
            // recycle the slot of a removed player
            if (newPlayers.Count > 0)
            {
                int cachedSlotData = newPlayers.GetAndRemoveLast();
                loadSlotInfo(removedPlayerSlot, onlinePlayers[cachedSlotData],notSelectable);
                loadedSlots[onlinePlayers[cachedSlotData].playerDoWId] = removedPlayerSlot;
                removedPlayerSlot.gameObject.SetActive(true);
            }
            else
            {
                inactiveSlots.Add(removedPlayerSlot);
                removedPlayerSlot.gameObject.SetActive(false);
            }
        }
        // Leftover newcomers take pooled slots first, and are instantiated only when the pool is
        // empty.
        if (newPlayers.Count > 0)
        {
            while (newPlayers.Count > 0)
            {
                if (inactiveSlots.Count > 0)
                {
                    PlayerSlotDescriptionGraphic cachedSlot = inactiveSlots.GetAndRemoveLast();
                    int cachedSlotData = newPlayers.GetAndRemoveLast();
                    loadSlotInfo(cachedSlot, onlinePlayers[cachedSlotData],notSelectable);
                    loadedSlots[onlinePlayers[cachedSlotData].playerDoWId] = cachedSlot;
                    cachedSlot.gameObject.SetActive(true);
                }
                else
                {
                    int cachedSlotData = newPlayers.GetAndRemoveLast();
                    instantiateNewSlot(cachedSlotData, onlinePlayers[cachedSlotData],notSelectable);
                }
            }
        }
        // Destroys the surplus beyond 10 pooled slots.
        while (inactiveSlots.Count > 10)
        {
            Destroy(inactiveSlots.GetAndRemoveLast().gameObject);
        }
    }

    /// <summary>
    /// Adding to loadedSlots throws if the id is already there, e.g. a duplicate id in the first
    /// array. Handlers are subscribed once per instance, and pooled slots keep them. SetParent
    /// keeps world scale, so localScale is reset to one afterwards.
    /// </summary>
    private PlayerSlotDescriptionGraphic instantiateNewSlot(int index, PlayerGraphicInfo pInfo, HashSet<int>notSelectable = null)
        {
            RectTransform slot = Instantiate(ui.slotRef);
            PlayerSlotDescriptionGraphic slotDescription = slot.GetComponent<PlayerSlotDescriptionGraphic>();
            slotDescription.SlotIndex = index;
            loadSlotInfo(slotDescription, pInfo,notSelectable);
            loadedSlots.Add(pInfo.playerDoWId,slotDescription);
            slotDescription.ChangeBuddyStateRequest += removeBuddyRequest;
            slotDescription.SelectionInteractionOccurred += selectBuddyRequest;
            slot.SetParent(ui.scrollContent);
            slot.localScale = Vector3.one;
            return slotDescription;
        }

    private void loadSlotInfo(PlayerSlotDescriptionGraphic slot, PlayerGraphicInfo info, HashSet<int> notSelectable = null)
    {
        slot.PlayerName = info.name;
        slot.PlayerRankScore = info.rankScore;
        slot.CanBeAddedToBuddies = !info.isBuddy;
        slot.DoWId = info.playerDoWId;
        // A slot is selectable unless its id is in notSelectable.
        slot.CanBeSelected = notSelectable == null || !notSelectable.Contains(info.playerDoWId);
        slot.LoadCustomCoatOfArms(CoatOfArms.custom,info.playerDoWId.ToString(),info.customCoatOfArms);
        // Without a presence monitor, PresenceStatus is left as it was.
        if (LobbyPersistence.PresenceMonitor != null)
        {
            slot.PresenceStatus = (PlayerProfileSlotGraphic.OnlineStatus)LobbyPersistence.PresenceMonitor.GetPlayerPresenceState(info.playerDoWId);
        }
    }

    /// <summary>
    /// Forwards the slot's ChangeBuddyStateRequest as RemoveBuddyRequest, using the id from the
    /// slot's PlayerInfos; it does nothing when there are no subscribers.
    /// </summary>
    private void removeBuddyRequest(PlayerSlotDescriptionGraphic suitor)
    {
        if (RemoveBuddyRequest != null)
        {
            RemoveBuddyRequest(suitor.PlayerInfos.playerDoWId);
        }
    }

    /// <summary>
    /// Forwards the selection with both the id and the slot; it does nothing when there are no
    /// subscribers.
    /// </summary>
    private void selectBuddyRequest(PlayerSlotDescriptionGraphic suitor)
    {
        if (SelectBuddyRequest != null)
        {
            SelectBuddyRequest(suitor.PlayerInfos.playerDoWId,suitor);
        }
    }
}
