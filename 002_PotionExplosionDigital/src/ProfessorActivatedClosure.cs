/*
 * Completes a tutorial chapter when the player uses the professor while its button is active, and
 * hides the professor help image when set up.
 */
using UnityEngine;

public class ProfessorActivatedClosure : TutorialChapterCustomClosure {
    bool canClose;
    PEXGameplayGraphic graphic;
    PEXGameplayInteractions iHub;

    public override void Initialize(PEXGameplayInteractions iHub, PEXGameplayGraphic graphic, GenericPopup tutorialPopup) {
        this.iHub = iHub;
        this.graphic = graphic;

        graphic.ProfessorHelpImageVisible = false;

        iHub.ProfessorInteractionOccurred += professorInteractionOccurred;
    }

    void professorInteractionOccurred() {
        // canClose is resampled on every interaction, so a tap while the button is inactive resets
        // it to false.
        canClose = graphic.ProfessorButtonIsActive;
        if (canClose && CloseChapter != null) {
            DeActivate();
            CloseChapter();
        }
    }

    public override bool CanCloseChapter() {
        return canClose;
    }

    public override void DeActivate() {
        base.DeActivate();
        iHub.ProfessorInteractionOccurred -= professorInteractionOccurred;
    }

}
