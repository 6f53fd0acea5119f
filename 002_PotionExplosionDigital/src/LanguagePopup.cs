/*
 * Steps the game language to the next entry of LocalizationManager.Language, wrapping at the end.
 */
using UnityEngine;

public class LanguagePopup : MonoBehaviour {

    public void ChangeLanguage()
    {
        int currLanguageIndex = (int)LocalizationManager.Instance.CurrentLanguage;
        // Example: German is 4, so (4 + 1) % 5 = 0 gives English. This works because the enum
        // values run from 0 without gaps.
        currLanguageIndex = (currLanguageIndex + 1) % System.Enum.GetValues(typeof(LocalizationManager.Language)).Length;
        print("New language is "+ (LocalizationManager.Language)currLanguageIndex);
        LocalizationManager.Instance.CurrentLanguage = (LocalizationManager.Language)currLanguageIndex;
    }

}
