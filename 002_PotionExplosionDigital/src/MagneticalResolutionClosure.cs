/*
 * Runs a tutorial chapter in which the player activates a potion and then takes specific marbles
 * from the dispenser. A beacon first marks the potion; activating it swaps that beacon for one
 * beacon per marble. Each tap on a required dispenser slot removes the matching beacon and counts
 * the take. While the closure is active, taps on depot slot 0 or the potion summary toggle the
 * tutorial popup. Every dispenser tap is checked against CanCloseChapter, and a pass unsubscribes
 * all four handlers and closes the chapter.
 */
using UnityEngine;

public class MagneticalResolutionClosure : TutorialChapterCustomClosure {
    public TutorialChapterData.DispenserFilter[] requiredMarbles;
    public TutorialChapterData.InteractionBeacon[] marbleBeacons;
    public TutorialChapterData.InteractionBeacon potionBeacon;

    int[] takenMarbles;
    GenericPopup popup;
    RectTransform[] beaconsInst;
    PEXGameplayInteractions iHub;
    PEXGameplayGraphic graphic;

    public override void Initialize(PEXGameplayInteractions iHub, PEXGameplayGraphic graphic, GenericPopup tutorialPopup) {
        popup = tutorialPopup;

        this.iHub = iHub;
        this.graphic = graphic;
        // The extra last entry holds the potion beacon; earlier entries hold marble beacons,
        // indexed like requiredMarbles.
        beaconsInst = new RectTransform[marbleBeacons.Length + 1];
        beaconsInst[marbleBeacons.Length] = initBeacon(potionBeacon, tutorialPopup.transform.parent.GetComponent<RectTransform>());

        takenMarbles = new int[requiredMarbles.Length];

        iHub.depotInteractions.slots[0].InteractionOccurred += depotInteractionOccurred;
        iHub.potionSummary.ActivatePotionInteractionOccurred += potionActivationOccurred;
        iHub.potionSummary.InteractionOccurred += potionSummaryInteractionOccurred;
        iHub.dispenserInteractions.InteractionOccurred += dispenserInteractionOccurred;
    }

    void depotInteractionOccurred(DepotSlotInteractions slot, int slotIndex) {
        if (activated)
            popup.gameObject.SetActive(!popup.gameObject.activeSelf);
    }

    void potionSummaryInteractionOccurred(PotionActivationSummaryInteractions.Interaction iType) {
        if (activated)
            popup.gameObject.SetActive(!popup.gameObject.activeSelf);
    }

    void potionActivationOccurred(int index, RectTransform potionGraphic) {
        // Runs even when not activated; the potion beacon is removed before the marble beacons
        // appear.
        Destroy(beaconsInst[beaconsInst.Length - 1].gameObject);
        beaconsInst[beaconsInst.Length - 1] = null;

        RectTransform parent = popup.transform.parent.GetComponent<RectTransform>();
        for (int i = 0; i < marbleBeacons.Length; i++)
            beaconsInst[i] = initBeacon(marbleBeacons[i], parent);
    }

    void dispenserInteractionOccurred(DispenserInteractions.InteractionType iType, SlotIndex sIndex) {
        if (activated && iType == DispenserInteractions.InteractionType.Tap) {
            for (int i = 0; i < requiredMarbles.Length; i++)
                if (requiredMarbles[i].AsSlotIndex() == sIndex) {
                    if (beaconsInst[i] != null) {
						Destroy(beaconsInst[i].gameObject);
						beaconsInst[i] = null;
					}
                    takenMarbles[i]++;
                }

            if (CanCloseChapter() && CloseChapter != null) {
                DeActivate();
                CloseChapter();
            }
        }
    }

    public override void Activate() {
        base.Activate();
    }

    public override void DeActivate() {
        base.DeActivate();

        iHub.depotInteractions.slots[0].InteractionOccurred -= depotInteractionOccurred;
        iHub.potionSummary.ActivatePotionInteractionOccurred -= potionActivationOccurred;
        iHub.dispenserInteractions.InteractionOccurred -= dispenserInteractionOccurred;
        iHub.potionSummary.InteractionOccurred -= potionSummaryInteractionOccurred;
    }

    public override bool CanCloseChapter() {
        bool close = true;
        // Each count must be exactly 1, or 0 when the previous count is 2. Example: [1,1] and
        // [2,0] close, [0,1] and [1,2] do not, and an empty array closes.
        for (int i = 0; i < takenMarbles.Length && close; i++)
            close = close && (takenMarbles[i] == 1 || (i > 0 && takenMarbles[i] == 0 && takenMarbles[i-1] == 2));
        return close;
    }
}
