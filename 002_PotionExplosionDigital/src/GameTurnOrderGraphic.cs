/*
 * Shows the turn order by filling one UI slot per player, in order, and hiding the slots left
 * over.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameTurnOrderGraphic : MonoBehaviour
{
    [System.Serializable]
    public class PlayerSlot
    {
        public Image avatar;
        public TextMeshProUGUI name;
        public RectTransform slotRoot;

        public void LoadPlayer(PlayerInfoGraphic player)
        {
            name.text = player.name;
            // Custom coats of arms are looked up by the player's local id; any other value maps to
            // a stock image.
            if (player.avatar == CoatOfArms.custom)
                avatar.sprite = DataManager.GraphicResources.GetCustomCoatOfArmsImage(player.localId);
            else
                avatar.sprite = DataManager.GraphicResources.GetCoatOfArmsImage(player.avatar, null);
        }
    }

    public PlayerSlot[] slots;
    // Use this for initialization
    void Start () 
	{
	}
	
	public void LoadPlayerOrder(PlayerInfoGraphic[] playerOreder)
    {
        // playerOreder must not be longer than slots, or indexing past the end of the array
        // throws.
        for (int i = 0; i < playerOreder.Length; i++)
            slots[i].LoadPlayer(playerOreder[i]);

        for (int i = playerOreder.Length; i < slots.Length; i++)
            slots[i].slotRoot.gameObject.SetActive(false);
    }
}
