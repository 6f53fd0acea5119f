/*
 * On each enable, fills the description with the localized logout text, putting the connected
 * player's name in place of its {0} placeholder.
 */
using TMPro;
using UnityEngine;
using RentaBex.PlayReal.Plugin.Manager;

public class LogoutDescription : MonoBehaviour {
    public TextMeshProUGUI description;
    private void OnEnable()
    {
        string s = LocalizationManager.LocalizedString("DOW_LOGOUT_DESCR");
        string username = PlayRealManager.Instance.Persistence.ConnectedPlayer.name;

        this.description.text = string.Format(s, username);
    }
}
