/*
 * A toggle switches between two developer text panels: on shows the production log and hides
 * exceptions, off reverses this.
 */
using System;
using com.playreal.game;
using TMPro;
using UnityEngine;

public class DevControls : MonoBehaviour {

    public TextMeshProUGUI exceptionPrinter;
    public TextMeshProUGUI productionLogPrinter;
    
    public void OnShowProductionLogToggleValueChanged(Boolean isOn) {
        productionLogPrinter.gameObject.SetActive(isOn);
        exceptionPrinter.gameObject.SetActive(!isOn);
    }
}
