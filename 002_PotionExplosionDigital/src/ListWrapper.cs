/*
 * Wraps one string list so a list of lists can be serialized, as in LocalizationMap's per-language
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ListWrapper
{
    /// <summary>
    /// Starts empty, so a new wrapper never has a null list.
    /// </summary>
    public List<string> list = new List<string>();
}
