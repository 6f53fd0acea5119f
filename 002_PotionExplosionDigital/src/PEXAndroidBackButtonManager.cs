/*
 * Lazily created singleton that raises BackButtonPressed on each frame in which Escape goes down.
 * On Android, Unity reports the back button as Escape.
 */
using System;
using UnityEngine;

public class PEXAndroidBackButtonManager : MonoBehaviour
{
    private static PEXAndroidBackButtonManager _instance;

    public static PEXAndroidBackButtonManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("AndroidBackButton");
                _instance = go.AddComponent<PEXAndroidBackButtonManager>();
            }
            return _instance;
        }
    }

    public event Action BackButtonPressed;

    void Update()
    {
        // GetKeyDown is true only in the frame the key goes down, so holding it fires the event
        // once.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (BackButtonPressed != null)
            {
                BackButtonPressed();
            }
        }
    }

}
