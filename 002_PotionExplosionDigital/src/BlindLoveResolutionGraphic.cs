/*
 * Adds a selectable heist slot to player profile notifications for a choice, and removes it again
 * afterwards. ConfigureChoosingList runs as a coroutine: each config row picks a profile, replaces
 * that profile's notification content with a copy of heistSlotRef, registers the copy with
 * interactions and then loads the row's configuration. Hide clears every profile's heist
 * notification through Close and deactivates this object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using PEX.Extentions;

public class BlindLoveResolutionGraphic : MonoBehaviour {
    public BlindLoveResolutionInteractions interactions;
    public RectTransform heistSlotRef;

    /// <summary>
    /// Reads activeSelf, so it stays true while a parent object is inactive.
    /// </summary>
    public bool IsVisible {
        get { return gameObject.activeSelf; }
    }

    void Start () {
    
    }

    /// <summary>
    /// The last value of each row indexes pGraphic, and the row position becomes the slot's Index.
    /// For example, if row 0 ends in 3, profile 3 gets slot 0.
    /// </summary>
    public IEnumerator ConfigureChoosingList (PlayersProfilesGraphic pGraphic, int[][] choosingListConfig) {
        for (var i = 0; i < choosingListConfig.GetLength(0); i++) {
            var profileSlotGraphic = pGraphic [choosingListConfig [i].Last ()];
            // Any earlier content is destroyed so the new slot is the profile's only notification
            // content.
            if (profileSlotGraphic.NotificationHasContent) {
                Destroy (profileSlotGraphic.NotificationCurrentContent.gameObject);
            }
            profileSlotGraphic.MaskNotificationContent = false;
            profileSlotGraphic.ShowHeistNotification = true;

            RectTransform heistSlot = Instantiate<RectTransform> (heistSlotRef);
            profileSlotGraphic.NotificationCurrentContent = heistSlot;
            BlindLoveResolutionFlaskSlotGraphic slotGraphic = heistSlot.GetComponent<BlindLoveResolutionFlaskSlotGraphic> ();
            heistSlot.SetParent (profileSlotGraphic.profileNotificationContentRoot);
            heistSlot.localScale = Vector3.one;
            heistSlot.localPosition = Vector3.zero;
            interactions.RegisterSlot (slotGraphic);
            profileSlotGraphic.NotificationArea = heistSlot.sizeDelta;

            // If the content root's parent has an Image, the slot's Button uses it as its target
            // graphic, so button transitions tint that Image.
            if (profileSlotGraphic.profileNotificationContentRoot.parent != null) { 
                Image heistInteractionGraphic;
                if ((heistInteractionGraphic = profileSlotGraphic.profileNotificationContentRoot.parent.GetComponent<Image>()) != null) {
                    var btn = heistSlot.GetComponent<Button>();
                    if(btn != null) {
                        heistSlot.GetComponent<Button> ().targetGraphic = heistInteractionGraphic;
                    }
                }
            }

            // The slot is instantiated and parented first, and its Index and configuration are set
            // only after this end-of-frame wait.
            yield return new WaitForEndOfFrame ();
            slotGraphic.Index = i;
            slotGraphic.LoadConfiguration (choosingListConfig [i].CutLast());
            // A selection hides only the notification of this slot's own profile.
            slotGraphic.SelectionRequest += (int index) => {
                profileSlotGraphic.ShowHeistNotification = false;
            };
        }
    }

    public void Show () {
        gameObject.SetActive (true);
    }

    /// <summary>
    /// Only hides the notifications and leaves their content objects in place.
    /// </summary>
    public void Close (PlayersProfilesGraphic pGraphic) {
        for (int i = 0; i < pGraphic.PlayerNum; i++) {
            pGraphic [i].ShowHeistNotification = false;
        }
    }

    /// <summary>
    /// After 0.8 seconds, destroys the content of profiles whose heist notification is already
    /// hidden.
    /// </summary>
    IEnumerator forcedClosureSequence (PlayersProfilesGraphic pGraphic) {
        yield return new WaitForSeconds (0.8f);
        for (int i = 0; i < pGraphic.PlayerNum; i++) {
            if (pGraphic [i].ShowHeistNotification == false && pGraphic [i].NotificationHasContent) {
                Destroy (pGraphic [i].NotificationCurrentContent.gameObject);
            }
        }
    }
        
    public void Hide (PlayersProfilesGraphic pGraphic) {
        if(pGraphic != null)
            Close (pGraphic);
        gameObject.SetActive (false);
    }
}
