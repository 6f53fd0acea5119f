/*
 * Maps the Android back button onto two UI toggles. If the tables toggle is on, it turns it off.
 * Otherwise, if the menu toggle is on, it turns that off. Otherwise it turns the menu on.
 * OnMenuInteractionOccurred shows or hides the menu's related objects, and the tables handler does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBackManager : MonoBehaviour {
    public Toggle menuToggleButton;
    public Toggle tablesToggleButton;

    public GameObject[] menuRelatedGameObjects;
    public GameObject[] tablesRelatedGameObjects;

    // Use this for initialization
    void Start () {
        PEXAndroidBackButtonManager.Instance.BackButtonPressed += androidBackButton;
        PEXAndroidBackButtonManager.Instance.transform.SetParent(transform);//PEXAndroidBackButtonManager has to be placed as a child of this script as it's DDoL
    }

    public void OnMenuInteractionOccurred(bool active)
    {
        foreach (var g in menuRelatedGameObjects)
            g.SetActive(active);
    }

    public void OnTablesInteractionOccurred(bool active)
    {
    }

    private void androidBackButton()
    {
        // Example: with both toggles on, one press only turns tables off, and a second press then
        // closes the menu.
        if (tablesToggleButton != null && tablesToggleButton.isOn)
            tablesToggleButton.isOn = false;
        else if (menuToggleButton != null && menuToggleButton.isOn)
            menuToggleButton.isOn = false;
        else if (menuToggleButton != null)
            menuToggleButton.isOn = true;
    }
}
