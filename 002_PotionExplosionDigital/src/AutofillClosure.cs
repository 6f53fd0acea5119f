/*
 * Closes a tutorial chapter once the player has used autofill and the expected graphic events have
 * played out. Causes from the game logic fill the wait list and record the pending cause queue
 * size. ShouldWaitPEXGECompletion matches incoming graphic events against that list and counts
 * each one it holds in clearanceCheck. PEXGECompleted counts them back down and closes the chapter
 * when the count returns to zero while canClose is set.
 */
using System.Collections.Generic;
using LSA.Logic.GenericInfrastructure;
using UnityEngine;

public class AutofillClosure : TutorialChapterCustomClosure {
    public TutorialChapterData.InteractionBeacon autofillBeacon;

    List<int> waitList;
    int clearanceCheck;
    int cQueue;
    bool autofillActivated;
    bool canClose;
    PEXGameplayInteractions iHub;
    GenericPopup popup;
    RectTransform autofillBeaconInst;

    public override void Initialize(PEXGameplayInteractions iHub, PEXGameplayGraphic graphic, GenericPopup tutorialPopup) {
        this.iHub = iHub;
        popup = tutorialPopup;

        autofillActivated = false;
        canClose = false;

        clearanceCheck = 0;
        waitList = new List<int>();

        if (autofillBeacon != null)
            autofillBeaconInst = initBeacon(autofillBeacon, tutorialPopup.transform.parent.GetComponent<RectTransform>());

        graphic.ProfessorHelpImageVisible = true;

        iHub.PerformAutofillInteractionOccurred += autofillInteractionOccurred;
    }

    /// <summary>
    /// Only the first autofill hides the popup and removes the beacon; later calls just keep the
    /// flag set.
    /// </summary>
    void autofillInteractionOccurred() {
        if (!autofillActivated && autofillBeaconInst != null) {
            popup.gameObject.SetActive(false);
            Destroy(autofillBeaconInst.gameObject);
        }
        autofillActivated = true;
    }

    public override void DeActivate() {
        base.DeActivate();
        iHub.PerformAutofillInteractionOccurred -= autofillInteractionOccurred;
    }

    public override bool CanCloseChapter() {
        return autofillActivated && canClose;
    }

    public override bool PEXGECompleted(PEXGraphicEvent pexge = null) {
        // Example: cause 23 arrives with an empty queue and event 40 is then matched, so
        // clearanceCheck becomes 1 and canClose true; that event's completion drops the count to 0
        // and closes the chapter.
        if (clearanceCheck > 0) {
            clearanceCheck--;
            if (clearanceCheck == 0 && canClose && CloseChapter != null) {
                DeActivate();
                CloseChapter();
                return true;
            }
        }
        else if (clearanceCheck == 0)
            return true;

        return false;
    }

    public override bool ShouldWaitPEXGECompletion(PEXGraphicEvent pexge = null) {
        if (pexge == null)
            return false;

        int idx = waitList.FindIndex((int wId) => { return wId == pexge.id; });
        if (idx != -1) {
            waitList.RemoveAt(idx);
            clearanceCheck++;
            canClose = (waitList.Count == 0 && cQueue == 0);
            return canClose;
        }
        // Event 43 is held as well, but it leaves canClose unchanged.
        if (pexge.id == 43) {
            clearanceCheck++;
            return canClose;
        }
        return canClose;
    }

    public override void UpdateWithCause(Cause c, int causeQueueSize) {
        if (c.id == 23)
            waitList.Add(40);

        cQueue = causeQueueSize;
    }

}
