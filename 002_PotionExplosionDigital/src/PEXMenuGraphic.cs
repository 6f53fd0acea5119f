/*
 * Holds the scene references for the menu's decor and popups, and is driven by PEXMenuFSM. It
 * swaps in a random professor pose and potion prefab, shows or hides the options objects, and
 * builds the tutorial and quit popups, whose buttons run the caller's actions. The quit popup is
 * kept in a field so it can be closed later from outside its own buttons.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PEXMenuGraphic {
    public RectTransform popupRoot;

    public GameObject[] optionsGameObjects;

    public Transform professorParent;
    public RectTransform[] professorAvailablePoses;

    public RectTransform potionPlacementTransform;
    public RectTransform[] availablePotions;

    public Image[] darkerClouds;
    public Image[] lighterClouds;

    public PEXColorMap colorMap;

    RectTransform currentPotion;
    RectTransform currentProf;

    GenericPopup quitGamePopup;

    /// <summary>
    /// An empty pose array leaves the current pose in place. Otherwise the previous instance is
    /// destroyed and a random prefab is instantiated and reparented. Its local scale and position
    /// are then reset, so it sits at the parent's origin at unit size.
    /// </summary>
    public void SetRandomProfessorPose() {
        if (professorAvailablePoses.Length < 1) { return; }

        int selected = UnityEngine.Random.Range(0, professorAvailablePoses.Length);
        if (currentProf != null) { MonoBehaviour.Destroy(currentProf.gameObject); }
        currentProf = MonoBehaviour.Instantiate(professorAvailablePoses[selected]);
        currentProf.SetParent(professorParent);
        currentProf.localScale = Vector3.one;
        currentProf.localPosition = Vector3.zero;
    }

    public void SetRandomPotion() {
        if (availablePotions.Length < 1) { return; }

        if (currentPotion != null) { MonoBehaviour.Destroy(currentPotion.gameObject); }
        int selected = UnityEngine.Random.Range(0, availablePotions.Length);
        currentPotion = MonoBehaviour.Instantiate<RectTransform>(availablePotions[selected]);
        currentPotion.SetParent(potionPlacementTransform);
        currentPotion.localScale = Vector3.one * 0.5f;
        currentPotion.localPosition = Vector3.zero;



        Animator inOutAnima = currentPotion.GetComponent<Animator>();
        // Each potion prefab index owns three consecutive animator layers after the first
        // type-specific one, so selected 2 sets layers base+6, base+7 and base+8 to full weight.
        int potionLayerIdx = DataManager.GraphicResources.PotionAnimatorFirstTypeSpecificLayer + (3 * selected);
        inOutAnima.SetLayerWeight(potionLayerIdx++, 1);
        inOutAnima.SetLayerWeight(potionLayerIdx++, 1);
        inOutAnima.SetLayerWeight(potionLayerIdx++, 1);

        inOutAnima.SetTrigger("instaComplete");
    }

    /// <summary>
    /// Button 0 runs DoTutorial. Any other button disposes the prompt and opens a reminder popup,
    /// and any button on the reminder disposes it and then runs Fallback.
    /// </summary>
    public void OpenTutorialRequest(Action DoTutorial, Action Fallback) {
        GenericPopup tutorialRequestPopup = DataManager.GraphicResources.InstantiateInformativePopup(popupRoot, LocalizationManager.LocalizedString("POPUP_TUTORIAL_TITLE"), LocalizationManager.LocalizedString("POPUP_TUTORIAL_CONTENT"), true);
        tutorialRequestPopup.ButtonPressed += bIndex => {
            switch (bIndex) {
                case 0:
                    DoTutorial();
                    break;
                default:
                    tutorialRequestPopup.Dispose();
                    GenericPopup reminderPopup = DataManager.GraphicResources.InstantiateInformativePopup(popupRoot, LocalizationManager.LocalizedString("POPUP_TUTORIAL_TITLE"), LocalizationManager.LocalizedString("POPUP_TUTORIAL_REJECTED_CONTENT"), false);
                    reminderPopup.ButtonPressed += bI => {
                        reminderPopup.Dispose();
                        Fallback();
                    };
                    break;
            }
        };

    }

    /// <summary>
    /// Button 0 runs QuitAction and any other button runs UndoQuitAction. The popup is disposed
    /// only by CloseLeaveGameBackRequest, which also clears the field.
    /// </summary>
    public void OpenLeaveGameBackRequest(Action QuitAction, Action UndoQuitAction) {
        quitGamePopup = DataManager.GraphicResources.InstantiateWarningPopup(popupRoot, LocalizationManager.LocalizedString("POPUP_ONLINE_FORFEITGAME_TITLE"), LocalizationManager.LocalizedString("ANDROID_CLOSE_MSG"), true);
        quitGamePopup.ButtonPressed += bIndex => {
            switch (bIndex) {
                case 0:
                    QuitAction();
                    break;
                default:
                    UndoQuitAction();
                    break;
            }
        };
    }

    public void CloseLeaveGameBackRequest() {
        if (quitGamePopup) {
            quitGamePopup.Dispose();
            quitGamePopup = null;
        }
    }

    public void ShowOptions() {
        for (int i = 0; i < optionsGameObjects.Length; i++) {
            optionsGameObjects[i].SetActive(true);
        }
    }

    public void HideOptions() {
        for (int i = 0; i < optionsGameObjects.Length; i++) {
            optionsGameObjects[i].SetActive(false);
        }
    }
}
