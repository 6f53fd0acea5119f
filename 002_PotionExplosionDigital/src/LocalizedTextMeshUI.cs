using TMPro;
using UnityEngine;

public class LocalizedTextMeshUI : TextMeshProUGUI {

    public string localizationKey;

    protected override void Start() {
        base.Start();

        // Only in play mode: the lambda subscription is never removed, so the manager keeps this
        // label referenced after it is destroyed.
        if (Application.isPlaying)
        {
            this.text = LocalizationManager.LocalizedString(localizationKey);
            LocalizationManager.Instance.LanguageUpdated += () => {
                UpdateLocalizedValue();
            };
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
