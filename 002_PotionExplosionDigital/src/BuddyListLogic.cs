/*
 * Keeps a buddy list view in step with the shared lobby cache. Show marks the list visible and
 * redraws it from LobbyPersistence.BuddyListCache, hiding the given ids. Later list updates redraw
 * only while the list is visible.
 */
using UnityEngine;
using System.Collections.Generic;
using com.zenmerix;

public class BuddyListLogic
{
    private List<Player> buddyList;
    private HashSet<int> filteredIds;
    private bool visible;

	public BuddyListLogic(BuddyListGraphic listGraphic = null)
    {
        Graphic = listGraphic;
    }
	
    public BuddyListGraphic Graphic { get; set; }

    private void RefreshGraphic()
    {
        if (LobbyPersistence.BuddyListCache != null)
            Graphic.LoadBuddyList(LobbyPersistence.BuddyListCache.ToArray(), filteredIds);
    }
    public virtual void Show(HashSet<int> filteredBuddysIds = null)
    {
        visible = true;
        // A null filter becomes an empty set, so the graphic always receives a set.
        filteredIds = filteredBuddysIds ?? new HashSet<int>();
        RefreshGraphic();
    }
    public virtual void Hide()
    {
        visible = false;
    }
    public void RefreshBuddyList(List<Player> updatedList)
    {
        buddyList = new List<Player>(updatedList);
        if (visible)
            RefreshGraphic();
    }

    public void RefreshBuddyState(Player buddy)
    {
    }
}
