/*
 * Switches highlighting of BasicHighlightableObject instances, chosen either from a flat list by
 * string or int tag or from groups by group tag, and looks up single group elements. Awake
 * replaces null lists with empty ones and subscribes to each controller's mark event, re-raising
 * it through its own UpdateHighlightsOccurred, so listeners only need this manager. Setters apply
 * to every match, not just the first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HighlightManager : MonoBehaviour
{
    [Serializable]
    public class HighlightGroup
    {
        public string description;
        public int tag;

        public List<BasicHighlightableObject> elements;

        /// <summary>
        /// A group reports the state of its first element only, so mixed states read as that
        /// element's value. A null or empty list reads as false and ignores writes.
        /// </summary>
        public bool Highlighted
        {
            get
            {
                if (elements != null && elements.Count > 0)
                {
                    return elements[0].Highlighted;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (elements != null && elements.Count > 0)
                {
                    foreach (var elem in elements)
                    {
                        elem.Highlighted = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Awake replaces null lists but not this array, so it must be assigned, even if empty, before
    /// Awake runs.
    /// </summary>
    public HighlightController[] controllers;

    public List<BasicHighlightableObject> highlightableObjects;
    public List<HighlightGroup> groups;

    public event Action<string> UpdateHighlightsOccurred;

    private void Awake()
    {
        if (highlightableObjects == null)
        {
            highlightableObjects = new List<BasicHighlightableObject>();
        }
        if (groups == null)
        {
            groups = new List<HighlightGroup>();
        }
        foreach (var controller in controllers)
        {
            controller.UpdateHighlightsMarkOccurred += (string mark) =>
            {
                UpdateHighlightsOccurred?.Invoke(mark);
            };
        }
    }

    /// <summary>
    /// A null tag matches every object, so calling with no argument highlights the whole list.
    /// </summary>
    public void TurnOnHighlight(string tag = null)
    {
        foreach (var item in highlightableObjects)
        {
            if (tag == null || item.StringTag == tag)
            {
                item.Highlighted = true;
            }
        }
    }

    public void TurnOffHighlight(string tag = null)
    {
        foreach (var item in highlightableObjects)
        {
            if (tag == null || item.StringTag == tag)
            {
                item.Highlighted = false;
            }
        }
    }

    /// <summary>
    /// Combines the two methods above: enabled picks the state, and a null tag means all objects.
    /// </summary>
    public void SetHighlightEnabled(bool enabled, string tag = null)
    {
        foreach (var item in highlightableObjects)
        {
            if (tag == null || item.StringTag == tag)
            {
                item.Highlighted = enabled;
            }
        }
    }

    /// <summary>
    /// This int overload has no wildcard. Objects left at the default intTag of -1 match a tag of
    /// -1.
    /// </summary>
    public void SetHighlightEnabled(bool enabled, int tag)
    {
        foreach (var item in highlightableObjects)
        {
            if (item.IntTag == tag)
            {
                item.Highlighted = enabled;
            }
        }
    }

    /// <summary>
    /// Groups sharing a tag are all set together. A group with an empty element list is left
    /// unchanged.
    /// </summary>
    public void SetGroupHighlightEnabled(bool enabled, int groupTag)
    {
        foreach (var item in groups)
        {
            if (item.tag == groupTag)
            {
                item.Highlighted = enabled;
            }
        }
    }

    /// <summary>
    /// Only elements whose intTag equals elementsTag inside matching groups change. Their elements
    /// list must be non-null because it is iterated without a check.
    /// </summary>
    public void SetGroupElementsHighlightEnabled(bool enabled, int groupTag, int elementsTag)
    {
        foreach (var group in groups)
        {
            if (group.tag == groupTag)
            {
                foreach (var item in group.elements)
                {
                    if (item.intTag == elementsTag)
                    {
                        item.Highlighted = enabled;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the first match in list order, or null. Example: for a group tagged 2 with elements
    /// tagged 0 and 1, GetGroupElement(2, 1) returns the second element.
    /// </summary>
    public IHighlightableObject GetGroupElement(int groupTag, int elementsTag)
    {
        foreach (var group in groups)
        {
            if (group.tag == groupTag)
            {
                foreach (var item in group.elements)
                {
                    if (item.intTag == elementsTag)
                    {
                        return item;
                    }
                }
            }
        }
        return null;
    }

    public IHighlightableObject GetSingleGroupElement(int groupTag)
    {
        foreach (var group in groups)
        {
            if (group.tag == groupTag)
            {
                // A lone element is returned whatever its tag; otherwise the element tagged with
                // the group tag is chosen. Example: group 3 holding tags 1 and 3 returns the
                // second, but holding 1 and 2 the search moves to later groups and may end in
                // null.
                if (group.elements.Count == 1)
                {
                    return group.elements[0];
                }
                else
                {
                    foreach (var item in group.elements)
                    {
                        if (item.intTag == groupTag)
                        {
                            return item;
                        }
                    }
                }
            }
        }
        return null;
    }
}
