using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// handles different kind of popups, one that can have between 1-3 buttons in the bottom, a message body and a top title

public class GenericPopup : MonoBehaviour
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI messageLabel;
    public TextMeshProUGUI buttonLabel;
    public Button[] popupButtons;
    
    // these are the actions that can be mapped from button clicks
    public event Action<int> ButtonPressed;
    public event Action AndroidBackPressed;

    private PEXAndroidBackButtonManager backButtonManager;

    // titleLabel access
    public string Title
    {
        get { return titleLabel != null ? titleLabel.text : null; }
        set { if (titleLabel != null) titleLabel.text = value; }
    }

    // messageLabel access
    public string Message
    {
        get { return messageLabel != null ? messageLabel.text : null; }
        set { if (messageLabel != null) messageLabel.text = value; }
    }

    // buttonLabel access
    public string ButtonText
    {
        get { return buttonLabel != null ? buttonLabel.text : null; }
        set { if (buttonLabel != null) buttonLabel.text = value; }
    }

    public bool IsVisible
    {
        // Reads the popup's own active flag, so it can be true while a parent is inactive.
        get { return this.gameObject.activeSelf; }
    }

    public virtual void Show(string title = null, string message = null)
    {
        // Null keeps the current text; an empty string clears it.
        if (title != null)
        {
            Title = title;
        }
        if (message != null)
        {
            Message = message;
        }
        this.gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        this.gameObject.SetActive(false);
    }

    // its public so the unity can see it, mapped with buttons
    public void ButtonCallback(int buttonIndex)
    {
        // No subscribers leaves the event null, so the click is ignored.
        if (ButtonPressed != null)
        {
            ButtonPressed(buttonIndex);
        }
    }

    private void AndroidBackCallback()
    {
        if (AndroidBackPressed != null)
        {
            AndroidBackPressed();
        }
    }

    public void Dispose()
    {
        // Unsubscribe before destroying so the manager no longer calls back into a destroyed
        // popup.
        PEXAndroidBackButtonManager.Instance.BackButtonPressed -= AndroidBackCallback;
        Destroy(this.gameObject);
    }

    private void OnEnable()
    {
        // Remove first so repeated enables leave exactly one subscription; removing a handler that
        // isn't subscribed does nothing.
        PEXAndroidBackButtonManager.Instance.BackButtonPressed -= AndroidBackCallback;
        PEXAndroidBackButtonManager.Instance.BackButtonPressed += AndroidBackCallback;
        backButtonManager = PEXAndroidBackButtonManager.Instance;
    }

    private void OnDisable()
    {
        // Hidden or destroyed popups stop receiving back presses; OnEnable subscribes again. The
        // manager subscribed to is used, so none is made while a scene is torn down.
        if (backButtonManager != null)
            backButtonManager.BackButtonPressed -= AndroidBackCallback;
    }

    private void OnDestroy()
    {

    }
}
