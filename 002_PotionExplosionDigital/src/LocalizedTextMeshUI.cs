using TMPro;
using UnityEngine;

public class LocalizedTextMeshUI : TextMeshProUGUI {

    public string localizationKey;

    private LocalizationManager localizationManager;

    protected override void Start() {
        base.Start();

        // Only in play mode: the subscription is removed again in OnDestroy, so the manager does not
        // keep this label referenced after it is destroyed.
        if (Application.isPlaying)
        {
            this.text = LocalizationManager.LocalizedString(localizationKey);
            localizationManager = LocalizationManager.Instance;
            localizationManager.LanguageUpdated += UpdateLocalizedValue;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        // The manager subscribed to is used, so none is made while a scene is torn down.
        if (localizationManager != null)
        {
            localizationManager.LanguageUpdated -= UpdateLocalizedValue;
        }
    }

    public void UpdateLocalizedValue()
    {
        this.text = LocalizationManager.LocalizedString(localizationKey);
    }

    /// <summary>
    /// Refreshes the text only when the key really changes; a null current key makes Equals throw.
    /// </summary>
    public void UpdateLocalizationKey(string nLocKey)
    {
        if (!localizationKey.Equals(nLocKey))
        {
            this.localizationKey = nLocKey;
            if (Application.isPlaying)
            {
                this.text = LocalizationManager.LocalizedString(this.localizationKey);
            }
        }
    }
}
