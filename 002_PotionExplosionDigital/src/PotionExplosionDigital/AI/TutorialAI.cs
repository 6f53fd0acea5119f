/*
 * Supplies the tutorial opponent's moves. While the tutorial manager lets the AI act, it returns
 * the current chapter's scripted action list. When that chapter has none, it falls back to a
 * seeded regular AI engine with its logging and timing turned off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PotionExplosionDigital.Rules;

namespace PotionExplosionDigital.AI {
	public class TutorialAI : PEAIBackbone {
		private AIEngine regularAI;
		private TutorialManager tManager;
		public TutorialAI(PEDigitalRulesSimulator simulator, int randomSeed, TutorialManager tutorialManager) : base(simulator) {
			regularAI = new AIEngine(simulator);
			regularAI.verboseBase = false;
			regularAI.verboseSimulation = false;
			regularAI.verboseFlow = false;
			regularAI.timeSimulations = false;
			regularAI.personality = AIPersonalityFactory.PersonalityForAICode(10);
			regularAI.RandomSeed = randomSeed;
			tManager = tutorialManager;
		}

		public override IEnumerator GetBestPlay(ActionList list, PEMatchStateSnapshot state) {
			yield return null;
		}
		public override ActionList GetBestPlay(PEMatchStateSnapshot snapshot) {
			if (tManager.AICanPlay) {
				var actionList = tManager.GetAiResponseList();
				if (actionList != null)
					return actionList;
				return regularAI.GetBestPlay(snapshot);
			}
			// Returning null means no play yet, while the tutorial is holding the AI back.
			return null;
		}
	}
}
