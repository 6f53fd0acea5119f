/*
 * Builds and tracks the new-game popup's player list: slots holds up to
 * PopupNewGameLogic.MaxSlotCount slot transforms. Prepare allocates it and must run before any
 * slot is inserted, added, read or removed. InsertSlot and AddSlot copy a slot template, configure
 * it, record it in slots and then re-check whether the play button may be pressed, while
 * RemoveSlot destroys and shifts. Button handlers only raise FlowUpdateRequest with the matching
 * FlowUpdates value. Custom coat-of-arms images for the slots and the metal sign come from the
 * shared cache or a coroutine download, and the sign's download is deferred to OnEnable while the
 * popup is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using PEX.Extentions;

public class PopupNewGameGraphic : MonoBehaviour {
    [System.Serializable]
    public class UI {

        [Header("Players")]
        public RectTransform playerListRoot;

        [Header("Add player slot ref")]
        public RectTransform addPlayerSlotRef;

        [Header("Potions preview")]
        public PotionSubsetSnapshotGraphic potionSubsetSnap;

        [Header("Play button")]
        public Button playButton;

        [Header("Game data")]
        public MetalSignGraphic signGraphic;
    }

    public enum FlowUpdates {
        PotionConfiguration,
        StartGame,
        Close
    }

    public UI ui;
    /// <summary>
    /// Array order is the logical order of players; null marks a free entry.
    /// </summary>
    protected RectTransform[] slots;
    public event System.Action<FlowUpdates> FlowUpdateRequest;
    /// <summary>
    /// True between OnEnable and OnDisable; IsVisible reports it, and SetSignAvatar uses it to
    /// choose between downloading now and deferring.
    /// </summary>
    private bool started;

    public RectTransform this[int key] {
        get {
            return slots[key];
        }
    }

    public string SignAvatarId { get; private set; }

    private class DownloadOnStart {
        public string cacheId;
        public string url;
    }

    private DownloadOnStart lazyDownload;

    public bool IsVisible {
        get {
            return started;
        }
    }

    /// <summary>
    /// Runs a sign download that SetSignAvatar deferred while the popup was disabled, then clears
    /// it so the download is issued once.
    /// </summary>
    private void OnEnable() {
        started = true;
        if (lazyDownload != null) {
            started = true;
            StartCoroutine(downloadCustomAvatar(lazyDownload.url, lazyDownload.cacheId));
            lazyDownload = null;
        }
    }

    private void OnDisable() {
        started = false;
    }

    public void Prepare() {
        slots = new RectTransform[PopupNewGameLogic.MaxSlotCount];
    }

    public AddPlayerSlotGraphic InsertSlot(int index, AddPlayerSlotGraphic.Configuration slotConfig) {
        RectTransform newSlot = Instantiate<RectTransform>(ui.addPlayerSlotRef);
        newSlot.SetParent(ui.playerListRoot);
        newSlot.localScale = Vector3.one;
        AddPlayerSlotGraphic slot = newSlot.GetComponent<AddPlayerSlotGraphic>();
        slot.SlotConfiguration = slotConfig;

        // When the last entry is occupied it is destroyed first so the insertion has room; that
        // removal re-checks the play button before the new slot is recorded.
        if (slots[PopupNewGameLogic.MaxSlotCount - 1] != null) {
            RemoveSlot(PopupNewGameLogic.MaxSlotCount - 1);
        }

        // The callback renumbers the Index of each slot moved by the insertion to its new array
        // position and leaves null entries alone.
        slots = slots.Insert(newSlot, index, false, (shiftedIndex, shiftedElement) => {
            if (shiftedElement != null) {
                shiftedElement.GetComponent<AddPlayerSlotGraphic>().Index = shiftedIndex;
            }
            return shiftedElement;
        });

        // Keeps the on-screen order under playerListRoot matching the array order.
        newSlot.SetSiblingIndex(index);
        OnSlotAdded(slot, slotConfig);
        return slot;
    }

    public AddPlayerSlotGraphic AddSlot(AddPlayerSlotGraphic.Configuration slotConfig) {

        RectTransform newSlot = Instantiate<RectTransform>(ui.addPlayerSlotRef);
        newSlot.SetParent(ui.playerListRoot);
        newSlot.localScale = Vector3.one;
        AddPlayerSlotGraphic slot = newSlot.GetComponent<AddPlayerSlotGraphic>();
        slot.SlotConfiguration = slotConfig;

        // The slot takes the first free entry; when every entry is filled it is still parented and
        // returned but not recorded, and its Index and sibling index are not set here, so it sits
        // last under playerListRoot.
        for (int i = 0; i < slots.Length; i++) {
            if (slots[i] == null) {
                slots[i] = newSlot;
                break;
            }
        }

        OnSlotAdded(slot, slotConfig);
        return slot;
    }

    /// <summary>
    /// Subclasses may override this; the base only refreshes the play-button state.
    /// </summary>
    protected virtual void OnSlotAdded(AddPlayerSlotGraphic addedSlot, AddPlayerSlotGraphic.Configuration slotConfig) {
        CheckInputFieldsForPlayability();
    }

    public AddPlayerSlotGraphic Slot(int slotIndex) {
        // Expects a non-null entry at slotIndex.
        return slots[slotIndex].GetComponent<AddPlayerSlotGraphic>();
    }

    public void RemoveSlot(int slotIndex) {
        // A call on a free index does nothing, including no play-button refresh.
        if (slots[slotIndex] == null) return;
        Destroy(slots.RemoveAndShift(slotIndex, null).gameObject);
        OnSlotRemoved();
    }

    protected virtual void OnSlotRemoved() {
        CheckInputFieldsForPlayability();
    }

    public void PotionConfigurationRequest() {
        if (FlowUpdateRequest != null) {
            FlowUpdateRequest(FlowUpdates.PotionConfiguration);
        }
    }

    public void StartGameRequest() {
        if (FlowUpdateRequest != null) {
            FlowUpdateRequest(FlowUpdates.StartGame);
        }
    }

    public void CloseRequest() {
        if (FlowUpdateRequest != null) {
            FlowUpdateRequest(FlowUpdates.Close);
        }
    }

    /// <summary>
    /// avatar is passed on as the download address; with a cache miss and an inactive object, no
    /// download is made or deferred.
    /// </summary>
    public void UpdateSlotCustomAvatar(int slotIndex, string avatar, string cacheId) {
        Sprite customImage = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, true);//Never dispose.
        if (customImage != null) {
            Slot(slotIndex).ui.avatarImage.sprite = customImage;
        } else if (gameObject.activeSelf) {
            StartCoroutine(downloadCustomAvatar(slotIndex, avatar, cacheId));
        }
    }

    /// <summary>
    /// The slot is looked up by index after the download finishes, so if slots shifted meanwhile,
    /// the image goes to whichever slot then holds slotIndex.
    /// </summary>
    private System.Collections.IEnumerator downloadCustomAvatar(int slotIndex, string avatar, string cacheId) {
        yield return StartCoroutine(DataManager.GraphicResources.DownloadCustomCoatOfArmsImage(avatar, cacheId));
        Sprite customCOA = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, true);//Don't plan to dispose it at the end of the game, could hurt a bit too much.
        if (customCOA != null) {
            Slot(slotIndex).ui.avatarImage.sprite = customCOA;
        }
    }

    public void SetSignAvatar(string downloadURL, string cacheId) {
        // Recorded before any branch, so SignAvatarId reflects the latest request even while its
        // image is pending.
        SignAvatarId = cacheId;
        if (DataManager.GraphicResources.HasCachedCustomCoatOfArms(cacheId)) {
            ui.signGraphic.SetDisplayedCoatOfArms(CoatOfArms.custom, cacheId);
        } else if (gameObject.activeSelf && started) {
            StartCoroutine(downloadCustomAvatar(downloadURL, cacheId));
        } else if (!started) {
            lazyDownload = new DownloadOnStart() { cacheId = cacheId, url = downloadURL };
        }
    }

    private System.Collections.IEnumerator downloadCustomAvatar(string downloadURL, string cacheId) {
        // Checks the cache again because a deferred request may already be filled when it runs;
        // the sign is then set to the custom coat in either case.
        if (!DataManager.GraphicResources.HasCachedCustomCoatOfArms(cacheId)) {
            yield return StartCoroutine(DataManager.GraphicResources.DownloadCustomCoatOfArmsImage(downloadURL, cacheId));
        }
        ui.signGraphic.SetDisplayedCoatOfArms(CoatOfArms.custom, cacheId);//Don't plan to dispose it at the end of the game, could hurt a bit too much.
    }

    public void UpdateExpectedSkillTokenCount() {
        ui.signGraphic.ResetRemainingTokens();
        ui.signGraphic.UpdateRemainingTokens(countActiveSlots());
    }

    /// <summary>
    /// Counts slots not in a placeholder configuration (Add, OnlineAdd or Empty), adds 2 and never
    /// returns less than 4: one configured slot gives max(3, 4) = 4, and three give max(5, 4) = 5.
    /// </summary>
    private int countActiveSlots() {
        int activeSlots = 0;

        foreach (RectTransform s in slots) {
            if (s == null) continue;
            AddPlayerSlotGraphic asg = s.GetComponent<AddPlayerSlotGraphic>();
            if ((asg != null)
                && (asg.SlotConfiguration != AddPlayerSlotGraphic.Configuration.Add)
                && (asg.SlotConfiguration != AddPlayerSlotGraphic.Configuration.OnlineAdd)
                && (asg.SlotConfiguration != AddPlayerSlotGraphic.Configuration.Empty)) {
                activeSlots++;
            }
        }

        return Mathf.Max(activeSlots + 2, 4); //slot 0 and 1 are always active
    }

    public void CheckInputFieldsForPlayability() {
        // Play is enabled only when every checked input field has text and slot 1 exists with a
        // configuration other than Add or OnlineAdd; an Empty slot 1 passes this check.
        ui.playButton.interactable = areInputFieldsFilled() && ((slots[1] != null)
            && (slots[1].GetComponent<AddPlayerSlotGraphic>().SlotConfiguration != AddPlayerSlotGraphic.Configuration.Add)
            && (slots[1].GetComponent<AddPlayerSlotGraphic>().SlotConfiguration != AddPlayerSlotGraphic.Configuration.OnlineAdd)
        );
    }

    private bool areInputFieldsFilled() {
        foreach (RectTransform s in slots) {
            if (s == null) continue;
            // Takes the first active legacy InputField found in the slot; inactive ones, such as
            // panels just cleared by emptyConfiguration, are skipped, slots without one count as
            // filled, and no slots at all gives true.
            InputField inputField = s.GetComponentInChildren<InputField>();
            if (inputField == null) continue;
            if (string.IsNullOrEmpty(inputField.text)) {
                return false;
            }
        }
        return true;
    }
}
