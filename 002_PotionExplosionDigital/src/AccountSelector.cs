/*
 * Writes each user's login into the text label with the same index and remembers the last account
 * index reported as selected.
 */
using com.playreal.game;
using UnityEngine;
using UnityEngine.UI;

public class AccountSelector : MonoBehaviour {

    public Text[] accountsDescriptions;
    public int SelectedAccount {
        get;
        private set;
    }

    public void AccountSelectedEvent(int index) {
        if(index != SelectedAccount) {
            SelectedAccount = index;
        }
    }

    public void LoadAccounts(User[] users) {
        // Needs at least as many labels as users; labels beyond the user count keep their text.
        for(int i = 0; i < users.Length; i++) {
            accountsDescriptions[i].text = users[i].Login;
        }
    }
}
