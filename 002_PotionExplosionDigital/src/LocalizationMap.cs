using UnityEngine;
using System;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class LocalizationMap : ScriptableObject
{
    public List<string> keys;
    public List<string> languages;
    public List<ListWrapper> values;


    public List<string> LanguageValuesList(string languageKey)
    {
        int valueKey = languages.IndexOf(languageKey);
        if (valueKey != -1)
        {
            return values[valueKey].list;
        }

        return values[0].list;
    }
}
