using System;
using PEX;
using PotionExplosionDigital;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

//Graphic data and callbacks for the online flow manager
public class PopupNewOnlineGameGraphic : PopupNewGameGraphic
{
	[Serializable]
	public class OnlineUI
	{
		[Header("Ranked")]
		public Animator				rankedButtonAnimator;
		public Image				rankedIcon;
		public TextMeshProUGUI 		rankedLabel;

		[Header("Time limit")]
		public Animator				timeLimitButtonAnimator;
		public TextMeshProUGUI 		timeLimitLabel;
	}

	public OnlineUI 			onlineUi;

	//online-specific properties
	public int TimeLimit
	{
		// The getter reads TimeLimits by index while the setter takes that index, so assigning
		// TimeLimit and reading it back returns the mapped value, not the assigned one.
		get{ return DataManager.GameConfiguration.TimeLimits[timeLimitIndex]; }
		set
		{
			timeLimitIndex = value;
			onlineUi.timeLimitLabel.text = DataManager.Filters.GetTimeSpanIndexDescription(value);
		}
	}
	public int TimeLimitIndex
	{ get{ return timeLimitIndex; } }
	int timeLimitIndex;


	public bool IsRanked
	{
		get{ return rankedConfig; }
		private set
		{
			if(value != rankedConfig)
			{
				rankedConfig = value;
				// Convert.ToInt16 turns the flag into 0 or 1, so the sprite names end in _0 for
				// casual and _1 for ranked.
				onlineUi.rankedIcon.sprite = Resources.Load<Sprite>("Shared/Sprites/Filters/filter_ranked_" + Convert.ToInt16(value));
			}
		}
	}
	bool rankedConfig;

	//Additional set-up for online-specific features
	public void PrepareOnlineAdditionalFeatures()
	{
		//Ranked rule
		rankedConfig = !DataManager.Instance.LastRankedConfiguration;
		IsRanked = DataManager.Instance.LastRankedConfiguration;
		TimeLimit = DataManager.Instance.LastTimeLimitConfiguration;
		if(IsRanked)
			onlineUi.rankedButtonAnimator.SetTrigger("CONDITION_startRanked");
		else
			onlineUi.rankedButtonAnimator.SetTrigger("CONDITION_startNonRanked");
		//Time limit rule
		onlineUi.timeLimitButtonAnimator.SetTrigger("CONDITION_start_" + timeLimitIndex);
	}

	public void OnRankedValueChange()
	{
		//Update UI
		IsRanked = !IsRanked;
		DataManager.Instance.LastRankedConfiguration = IsRanked;
	}

	public void OnTimeLimitValueChange()
	{
		//Update UI
		TimeLimit = (timeLimitIndex+1) % DataManager.GameConfiguration.TimeLimitsPossibleValues;
		DataManager.Instance.LastTimeLimitConfiguration = timeLimitIndex;
	}

	//Lobby slots update
	protected override void OnSlotAdded (AddPlayerSlotGraphic addedSlot, AddPlayerSlotGraphic.Configuration slotConfig)
	{
		//No, it's useless to perform the check whether we are adding an additional opponent
		//since is already checked in any case before allowing the player to really add it
		RefreshPlayButtonState();
	}

	//Lobby slots update
	protected override void OnSlotRemoved()
	{
		RefreshPlayButtonState();
	}

	public void RefreshPlayButtonState()
	{
		// Start disabled and enable only when an online opponent or invited friend slot exists, so
		// an empty or local-only lobby cannot be started.
		ui.playButton.interactable = false;
		//If any contender slot is detected, reactivate the button
		for(int i=0; i< slots.Length; i++)
		{
			if(slots[i] != null)
			{
				if(slots[i].GetComponent<AddPlayerSlotGraphic>() != null)
				{
					if(slots[i].GetComponent<AddPlayerSlotGraphic>().SlotConfiguration == AddPlayerSlotGraphic.Configuration.OnlineOpponent || 
					   slots[i].GetComponent<AddPlayerSlotGraphic>().SlotConfiguration == AddPlayerSlotGraphic.Configuration.InvitedBuddy)
					{
						ui.playButton.interactable = true;
						break;
					}
				}
			}
		}
	}
}
