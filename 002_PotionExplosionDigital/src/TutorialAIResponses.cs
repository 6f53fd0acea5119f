/*
 * Stores scripted AI moves as asset data and turns one chapter's entries into an ActionList. Each
 * Cause is built from its cause id and its parameter array, which AddOnTop combines with the
 * player id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using PotionExplosionDigital.Rules;
using LSA.Logic.GenericInfrastructure;
using PEX.Extentions;

public class TutorialAIResponses : ScriptableObject {
	public TutorialChapterResponses[] responses;
	public ActionList this[int key] {
		get { return responses[key].AsActionList(); }
	}

	[Serializable]
	public class EditorCause {
		[HideInInspector] public string desctiption;
		public PECause.Desctiption causeId;
		public int playerId;
		public int[] otherParameters;
	}
	[Serializable]
	public class TutorialChapterResponses {
		public EditorCause[] responseList;
		public ActionList AsActionList() {
			var aiActions = new ActionList { actions = new List<Cause>()};
			foreach (var cause in responseList) {
				aiActions.actions.Add(new Cause((int)cause.causeId, cause.otherParameters.AddOnTop(cause.playerId)));
			}
			return aiActions;
		}
	}
}
