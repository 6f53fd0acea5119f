/*
 * Shows a read-only row of previews for the chosen potions. Setting PotionConfiguration to a mask
 * of at most six bits clears the old previews. It then instantiates one preview per chosen potion,
 * in ascending order, into consecutive slots. The nested UI owns these instances and destroys them
 * when they are replaced or cleared.
 */
using PotionExplosionDigital;
using PEX;
using PEX.Extentions;
using UnityEngine;
using System;
using PotionExplosionDigital.Rules;

//Class for showing what potions are already selected in a snapshot view, not allowing user interaction
public class PotionSubsetSnapshotGraphic : MonoBehaviour 
{
	[Serializable]
	public class UI
	{
		public RectTransform[]		potionSlots;

		RectTransform[]				slotsContents;


		/// <summary>
		/// With content, destroys the previous occupant of slot i, then stores and reparents the
		/// new content at unit scale and zero position. With null, it only returns what slot i
		/// holds.
		/// </summary>
		public RectTransform SlotContent(int i, RectTransform content = null)
		{
			if(content != null)
			{
				if(slotsContents == null)
					slotsContents = new RectTransform[potionSlots.Length];
				
				//Destroy last content for this index
				if(slotsContents[i] != null)
					UnityEngine.Object.Destroy(slotsContents[i].gameObject);
				
				//Store this content
				slotsContents[i] = content;
				//Adopt
				content.SetParent(potionSlots[i]);
				content.localScale = Vector3.one;
				content.localPosition = Vector3.zero;
			}
			else
				content = slotsContents[i];
			
			return content;
		}
		
		public void ClearContents()
		{
			if(slotsContents != null)
			{
				for(int i=0; i<slotsContents.Length; i++)
				{
					if(slotsContents[i] != null)
						UnityEngine.Object.Destroy(slotsContents[i].gameObject);
				}
			}
		}
	}


	public UI		ui;


	//PUBLIC BEHAVIOUR
	int pConfig;
	public int PotionConfiguration
	{
		get{ return pConfig; }
		set
		{
			if(value.SetBitsCount() <= 6)
			{
				pConfig = value;
				ui.ClearContents();
				//Mount descriptions
				int i=1, j=0;
				// Scans potions 1 to 8 while j counts filled slots, so mask 0b1010 puts potion 2
				// in slot 0 and potion 4 in slot 1.
				while(i <= 8)
				{
					if(PEPotionByteId.IsUsed(pConfig, i))
					{
						ui.SlotContent(j, UnityEngine.Object.Instantiate(DataManager.GraphicResources.PotionTypeDepotPreview(i)));
						j++;
					}
					
					i++;
				}
			}
		}
	}

	public void ClearConfiguration()
	{
		ui.ClearContents();
	}
}
