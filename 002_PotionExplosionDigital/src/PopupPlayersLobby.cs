/*
 * Shows a lobby popup with two tabs, the buddy list and the online players list, where only the
 * selected tab's panel is visible and its button is disabled. Show(int) must run before
 * TabSelected, because it fills the panel array that TabSelected walks.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPlayersLobby : GenericPopup
{
    public BuddyListGraphic buddyListGraphic;

    public OnlinePlayerListGraphic onlinePlayersGraphic;

    public Button[] tabs;
    GameObject[] tabsContents;

    public void Show(int activeSectionIndex)
    {
        tabsContents = new GameObject[] { buddyListGraphic.gameObject, onlinePlayersGraphic.gameObject};

        TabSelected(activeSectionIndex);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// This overload only activates the popup and never fills the panel array, so TabSelected needs
    /// an earlier Show(int).
    /// </summary>
    public override void Show(string title = null, string message = null)
    {
        gameObject.SetActive(true);
    }

    public override void Hide()
    {
        gameObject.SetActive(false);
    }

    public void TabSelected(int index)
    {
        for (int i = 0; i < tabsContents.Length; ++i)
        {
            tabsContents[i].SetActive(i == index);
            // The tab buttons are matched to panels by index, so tabs needs at least as many
            // entries as the panels.
            tabs[i].interactable = i != index;
        }
    }
}
