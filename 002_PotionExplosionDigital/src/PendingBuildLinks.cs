using PotionExplosionDigital.Rules;
using UnityEngine;

// TEMPORARY build links (issue 6). PEXLogicBridge names two classes whose files are not in the build yet:
// PEXGameplayFSM (its PreloadedGame; gameplay screen, issue 8) and TutorialAI (issue 5; it needs the rest of
// TutorialManager, issue 9). Each part below carries only what the bridge touches and is deleted when the class's
// own file compiles. Neither is used by an offline match that is not a tutorial.

public class PEXGameplayFSM : MonoBehaviour
{
	public struct PreloadedGame
	{
		public GameInstance instance;
		public TutorialManager tutorial;
	}
}

namespace PotionExplosionDigital.AI
{
	public class TutorialAI : AIEngine
	{
		public TutorialAI(PEDigitalRulesSimulator simulator, int randomSeed, TutorialManager tutorialManager) : base(simulator)
		{
			RandomSeed = randomSeed;
		}
	}
}
