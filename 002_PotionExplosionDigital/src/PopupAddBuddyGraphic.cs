/*
 * Relays a buddy pick from the list graphic as a Confirm flow update, storing the picked entry in
 * LastSelectedBuddy first, and relays CancelRequest as Cancel. Prepare must run before any pick is
 * relayed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//View for picking a friend in the friend list
public class PopupAddBuddyGraphic : MonoBehaviour
{
	//-----UPDATES-----
	public enum FlowUpdates
	{
		Confirm,
		Cancel
	}
	//END-----UPDATES-----

	[Serializable]
	public class UI
	{
		[Header("Main Graphic")]
		public BuddyListGraphic			graphic;
	}

	public UI				ui;
	private bool			callbackRegistered = false;

	public event Action<FlowUpdates>	FlowUpdateRequest;

	public PlayerSlotDescriptionGraphic LastSelectedBuddy
	{
		get;
		private set;
	}

	public void Prepare()
	{
		// The flag keeps repeated Prepare calls from stacking handlers that would each raise
		// Confirm for the same pick.
		if( !callbackRegistered )
		{
			ui.graphic.SelectBuddyRequest += ( int playerDoWId, PlayerSlotDescriptionGraphic graphicInfos ) =>
			{
				LastSelectedBuddy = graphicInfos;
				if( FlowUpdateRequest != null )
					FlowUpdateRequest( FlowUpdates.Confirm );
			};

			callbackRegistered = true;
		}
	}

	public void CancelRequest()
	{
		if(FlowUpdateRequest != null)
			FlowUpdateRequest(FlowUpdates.Cancel);
	}
}
