/*
 * Keeps one persistent localization manager that maps text keys to strings in the current
 * language. Awake restores the language saved in DataManager, falling back to the enum default,
 * and writes the result back. The table is built lazily by the first lookup, and rebuilt whenever
 * CurrentLanguage is assigned; listeners of LanguageUpdated are told after the rebuild.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LocalizationManager : MonoBehaviour {

    private static LocalizationManager _instance;

    public enum Language { English, Italian, French, Spanish, German }

    /// <summary>
    /// Null means not loaded yet. LocalizedString and GetKeysWithRoot check for null and load on
    /// first use.
    /// </summary>
    private Dictionary<string, string> localization;

    private Language currentLanguageKey;

    private bool forceLanguageChoice = false;

    private Language forcedLanguageChoice;

    public event Action LanguageUpdated;

    public static LocalizationManager Instance
    {
        get {
            // A new manager is created on first access, and its Awake runs immediately inside
            // AddComponent.
            if (_instance == null)
            {
                GameObject go = new GameObject("LocalizationManager");
                _instance = go.AddComponent<LocalizationManager>();
            }
            return _instance;
        }
    }

    public LocalizationManager.Language CurrentLanguage
    {
        get { return currentLanguageKey; }
        set
        {
            currentLanguageKey = value;
            DataManager.Instance.LastChosenLanguage = value.ToString();
            // The map is rebuilt before LanguageUpdated fires, so handlers that call
            // LocalizedString already get the new language.
            loadMap();
            if (this.LanguageUpdated != null)
            {
                this.LanguageUpdated();
            }
        }
    }


    void Awake()
    {
        // A second copy, for example one placed in a later scene, destroys itself and leaves the
        // first in charge.
        if (_instance != null)
        {
            Destroy(base.gameObject);
            return;
        }

        _instance = this;


        //For auto init
        localization = null;

        System.Array allLanguages= System.Enum.GetValues(typeof(Language));

        // The saved value is compared with enum names. If it matches none, the index is -1 and the
        // language stays English, the enum default.
        int baseLanguageIndex = System.Array.FindIndex((Language[])allLanguages, l =>  (l.ToString().Equals(DataManager.Instance.LastChosenLanguage)) );
        if (baseLanguageIndex != -1)
        {
            // Casting the array index works because the enum values equal their positions, 0 to 4.
            currentLanguageKey = (Language)baseLanguageIndex;
        }

        Debug.Log("Language set to " + this.currentLanguageKey);

        // Writing the name back ensures the stored value is always a valid language name after
        // startup.
        DataManager.Instance.LastChosenLanguage = this.currentLanguageKey.ToString();

        DontDestroyOnLoad(base.gameObject);

    }

    /// <summary>
    /// Static, but it fills the current instance's table. Callers reach it after Instance or Awake
    /// has set _instance.
    /// </summary>
    static void loadMap()
    {

        LocalizationMap lmap = Resources.Load<LocalizationMap>("ScriptableObjects/LocalizationMap");

        // A fresh dictionary is used each time, so keys from the previous language never remain.
        _instance.localization = new Dictionary<string, string>();

        List<string> localizedValues = lmap.LanguageValuesList(_instance.currentLanguageKey.ToString());
        Debug.Log("key count "+lmap.keys.Count);
        Debug.Log("localizedValues count " + localizedValues.Count);

        // Keys and values are paired by index, up to the shorter list. For example, 10 keys with 8
        // values leaves the last 2 keys unmapped. Dictionary.Add throws if a key appears twice in
        // the list.
        for (int i = 0; (i < lmap.keys.Count) && (i < localizedValues.Count); i++)
        {
            _instance.localization.Add(lmap.keys[i],localizedValues[i]);
        }

    }

    public static string LocalizedString(string key)
    {

        if (Instance.localization == null)//auto init
        {
            loadMap();
        }

        if (_instance.localization.ContainsKey(key))
        {
            return _instance.localization[key];
        }
        else
        {
            // A missing key comes back unchanged, so untranslated text shows its key instead of
            // failing.
            return key;
        }
    }

    public static string[] GetKeysWithRoot(string root)
    {
        if (Instance.localization == null)
        {
            loadMap();
        }

        // Prefix match on the keys of the current table. An empty root matches every key.
        return _instance.localization.Keys.Where(k => k.StartsWith(root)).ToArray();
    }
}
