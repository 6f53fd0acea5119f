/*
 * Shows the tutorial popup with a staged entrance. After the base Show, it picks the professor's
 * east or default animation pair and triggers it, then waits frame by frame until layer 0 reaches
 * the waiting state. It then switches the popup on and, a frame later, brings in the next button.
 */
using UnityEngine;
using System.Collections;
using PEX;

public class TutorialPopup : GenericPopup {
	public Animator professorAnima;
	public Animator popupAnima;
	public Animator nextButtonAnima;

	public PEXDefaultAnimatedButton.EntryDirection profDirection;
	private struct ProfessorDirection {
		public int triggerHash;
		public int waitingLoopHash;
	}
	private ProfessorDirection pDir;

	public override void Show(string title = null, string message = null) {
		base.Show(title, message);
		switch (profDirection) {
			case PEXDefaultAnimatedButton.EntryDirection.east:
				pDir = new ProfessorDirection { triggerHash = Animator.StringToHash("inOut_dx"), waitingLoopHash = Animator.StringToHash("in_dx") };
				break;
			default:
				pDir = new ProfessorDirection { triggerHash = Animator.StringToHash("inOut_sx"), waitingLoopHash = Animator.StringToHash("in_sx") };
				break;
		}
		StartCoroutine(showSequence());
	}

	private IEnumerator showSequence() {
		professorAnima.SetTrigger(pDir.triggerHash);
		while (professorAnima.GetCurrentAnimatorStateInfo(0).shortNameHash != pDir.waitingLoopHash) {
			yield return new WaitForEndOfFrame();
		}
		popupAnima.SetBool("is_on", true);
		yield return null;
		nextButtonAnima.SetTrigger("inOut_bottom");
	}
}
