/*
 * Drives one player slot in a list: the SlotConfiguration setter swaps in a sub-panel copied from
 * a template under configRoot for the chosen mode and exposes its SlotConfigurationUI, which is
 * where name changes are shown. Coat-of-arms changes set the avatar sprite from cached resources.
 * A custom image that is missing from the cache is downloaded by a coroutine, or, before Start has
 * run, remembered in lazyDownload and fetched from Start. Avatar taps reach AvatarChangeRequest
 * listeners only while SelectableAvatar is set. The started flag and lazyDownload are shared by
 * UpdateSlotCustomAvatar and Start, so a download requested before the first frame is not lost.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AddPlayerSlotGraphic : ListSlot {
    /// <summary>
    /// Scene references: configRoot is the parent that receives the instantiated sub-panel, and
    /// each ...ConfigRef is the template copied for one Configuration value.
    /// </summary>
    [System.Serializable]
    public class UI {
        [Header("Avatar")]
        public RectTransform avatarVisibilityRoot;
        public Image avatarImage;
        public Image avatarPressedImage;

        [Header("Defaults")]
        public RectTransform configRoot;

        [Header("Dynamic elements ref")]
        public RectTransform addPlayerConfigRef;
        public RectTransform onlineAddPlayerConfigRef;
        public RectTransform localPlayerConfigRef;
        public RectTransform localLoggedConfigRef;
        public RectTransform localAIConfigRef;
        public RectTransform onlineOpponentConfigRef;
        public RectTransform invitedBuddyConfigRef;
    }

    /// <summary>
    /// Empty means no sub-panel; every other value maps to exactly one template in UI through the
    /// setter's switch.
    /// </summary>
    public enum Configuration {
        Empty,
        Add,
        OnlineAdd,
        LocalPlayer,
        LocalLoggedPlayer,
        LocalAI,
        OnlineOpponent,
        InvitedBuddy
    }

    public UI ui;
    /// <summary>
    /// Starts as Empty, the enum's default value, so the first non-Empty assignment builds a panel
    /// without clearing children first.
    /// </summary>
    private Configuration config;
    /// <summary>
    /// Set by Start and never cleared; decides whether UpdateSlotCustomAvatar may start a coroutine
    /// now or must defer it.
    /// </summary>
    private bool started;
    public event System.Action<AddPlayerSlotGraphic> AvatarChangeRequest;

    /// <summary>
    /// Taken from the most recently instantiated panel; it is left unchanged when the configuration
    /// becomes Empty.
    /// </summary>
    public SlotConfigurationUI SlotUi { get; private set; }

    /// <summary>
    /// Reads and writes the local active flag of avatarVisibilityRoot, not whether it is visible in
    /// the hierarchy.
    /// </summary>
    public bool HasAvatar {
        get {
            return ui.avatarVisibilityRoot.gameObject.activeSelf;
        }
        set {
            ui.avatarVisibilityRoot.gameObject.SetActive(value);
        }
    }

    public bool SelectableAvatar { get; set; }

    public virtual Configuration SlotConfiguration {
        get {
            return config;
        }
        set {
            // Reassigning the current value is a no-op, so the panel is not rebuilt.
            if (value == config) return;

            //If we had an initialized slot, and we are resetting its configuration
            //we should clear all the children.
            if ((value != Configuration.Empty) && (config != Configuration.Empty)) {
                // A move to Empty is cleared in the switch below instead, and leaving Empty needs
                // no clearing.
                emptyConfiguration();
            }

            config = value;

            //Setup new slot UI
            RectTransform configurationRoot = null;

            // Example: Add to LocalAI destroys the Add panel above, then copies localAIConfigRef
            // here; Empty to Add skips the clearing.
            switch (config) {
                case Configuration.LocalPlayer:
                    configurationRoot = Instantiate<RectTransform>(ui.localPlayerConfigRef);
                    break;
                case Configuration.Add:
                    configurationRoot = Instantiate<RectTransform>(ui.addPlayerConfigRef);
                    break;
                case Configuration.OnlineAdd:
                    configurationRoot = Instantiate<RectTransform>(ui.onlineAddPlayerConfigRef);
                    break;
                case Configuration.LocalLoggedPlayer:
                    configurationRoot = Instantiate<RectTransform>(ui.localLoggedConfigRef);
                    break;
                case Configuration.LocalAI:
                    configurationRoot = Instantiate<RectTransform>(ui.localAIConfigRef);
                    break;
                case Configuration.OnlineOpponent:
                    configurationRoot = Instantiate<RectTransform>(ui.onlineOpponentConfigRef);
                    break;
                case Configuration.InvitedBuddy:
                    configurationRoot = Instantiate<RectTransform>(ui.invitedBuddyConfigRef);
                    break;
                case Configuration.Empty:
                    emptyConfiguration();
                    break;

            }

            // Only non-Empty cases produce a root; SetParent keeps the world position by default,
            // so local position and scale are reset to sit at the parent's origin at unit scale.
            if (configurationRoot != null) {
                configurationRoot.SetParent(ui.configRoot);
                configurationRoot.localPosition = Vector3.zero;
                configurationRoot.localScale = Vector3.one;
                SlotUi = configurationRoot.GetComponent<SlotConfigurationUI>();

                // A zero sizeDelta makes the panel's rect match its anchors inside configRoot.
                configurationRoot.sizeDelta = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Children are gathered before any is touched; Destroy only takes effect at the end of the
    /// frame, so each child is also deactivated to vanish at once and to be skipped by active-only
    /// lookups meanwhile.
    /// </summary>
    private void emptyConfiguration() {
        GameObject[] children = new GameObject[ui.configRoot.childCount];
        for (int i = 0; i < children.Length; i++) {
            children[i] = ui.configRoot.GetChild(i).gameObject;
        }
        for (int i = 0; i < children.Length; i++) {
            children[i].SetActive(false);
            Destroy(children[i]);
        }
    }

    public void OnPlayerNameChanged(string nName) {
        // Expects SlotUi from an earlier non-Empty configuration; the first label wins over the
        // input field when both exist.
        if (SlotUi.labels.Length > 0) {
            SlotUi.labels[0].text = nName;
        } else if (SlotUi.inputField != null) {
            SlotUi.inputField.text = nName;
        }
    }

    public void OnCoatOfArmsChanged(CoatOfArms nCoat, string cacheId, string downloadURL) {
        // A custom coat with no cacheId returns early and leaves both avatar images untouched.
        if (nCoat == CoatOfArms.custom) {
            if (cacheId != null) {
                Sprite customImage = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, false);
                if (customImage != null) {
                    ui.avatarImage.sprite = customImage;
                } else if (downloadURL != null) {
                    UpdateSlotCustomAvatar(cacheId, downloadURL);
                }
            } else {
                return;
            }
        } else {
            ui.avatarImage.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(nCoat, null);
        }
        // Copies the sprite current at this moment; a download begun above later updates only
        // avatarImage.
        if (ui.avatarPressedImage != null) {
            ui.avatarPressedImage.sprite = ui.avatarImage.sprite;
        }
    }

    public bool HasAvatarChangeListener {
        get { return AvatarChangeRequest != null; }
    }

    public void InteractionOccurredOnAvatarChange() {
        // Needs both a listener and SelectableAvatar; otherwise the interaction is ignored.
        if (AvatarChangeRequest != null && SelectableAvatar) {
            AvatarChangeRequest(this);
        }
    }

    //As a canonical rule, remember: always update the images in a slot through this method.
    //If the gameObject is active and started, it will download the missing coat of arms immediately, otherwise it will schedule a lazy download on start.
    public void UpdateSlotCustomAvatar(string cacheId, string downloadURL) {
        //Matching the imagery by name in order for it to persist in the logic data container.
        Sprite customImage = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, false);
        if (customImage != null) {
            ui.avatarImage.sprite = customImage;
        } else {
            // StartCoroutine needs an active object, hence the activeSelf check; if the object is
            // inactive after Start, the request is dropped.
            if (gameObject.activeSelf && started) {
                StartCoroutine(downloadCustomAvatar(downloadURL, cacheId));
            } else if (!started) {
                // Only the latest deferred request is kept; an earlier pending one is overwritten.
                lazyDownload = new DownloadOnStart() { cacheId = cacheId, url = downloadURL };
            }
        }
    }

    private class DownloadOnStart {
        public string cacheId;
        public string url;
    }

    private DownloadOnStart lazyDownload;

    /// <summary>
    /// Waits for the shared download coroutine, then reads the cache again; if the image still is
    /// not there, the current sprite is kept.
    /// </summary>
    private System.Collections.IEnumerator downloadCustomAvatar(string downloadURL, string cacheId) {
        yield return StartCoroutine(DataManager.GraphicResources.DownloadCustomCoatOfArmsImage(downloadURL, cacheId));
        Sprite customCOA = DataManager.GraphicResources.GetCustomCoatOfArmsImage(cacheId, true);//Don't plan to dispose it at the end of the game, could hurt a bit too much.
        if (customCOA != null) {
            ui.avatarImage.sprite = customCOA;
        }
    }

    /// <summary>
    /// Start runs once, so a deferred download is issued at most once and then cleared.
    /// </summary>
    private void Start() {
        started = true;
        if (lazyDownload != null) {
            StartCoroutine(downloadCustomAvatar(lazyDownload.url, lazyDownload.cacheId));
            lazyDownload = null;
        }
    }
}
