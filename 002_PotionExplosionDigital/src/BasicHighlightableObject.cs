using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BasicHighlightableObject : MonoBehaviour, IHighlightableObject
{
    [System.Serializable]
    public class HighlightableComponent
    {
        public string description;
        public Image[] images;
        public Material highlightedMaterial;
        public Material regularMaterial;

        private bool isHighlighted;

        public virtual bool Highlighted
        {
            get { return isHighlighted; }
            set
            {
                isHighlighted = value;
                Material toApply = value ? highlightedMaterial : regularMaterial;
                foreach (var item in images)
                {
                    if (item != null)
                    {
                        item.material = toApply;
                    }
                    else
                    {
#if UNITY_EDITOR
                        Debug.LogError("Missing image ref in BasicHighlightableObject.HighlightableComponent");
#endif
                    }
                }
            }
        }
    }

    private class HighlightsState
    {
        public bool mainHighlightsState;
        public Dictionary<HighlightableComponent, bool> componentsState;

        public HighlightsState(BasicHighlightableObject toSave = null)
        {
            Save(toSave);
        }

        public void Save(BasicHighlightableObject toSave)
        {
            if (toSave != null)
            {
                componentsState = new Dictionary<HighlightableComponent, bool>();
                mainHighlightsState = toSave.Highlighted;
                foreach (var item in toSave.components)
                {
                    componentsState.Add(item, item.Highlighted);
                }
            }
        }

        public void Restore(BasicHighlightableObject toRestore)
        {
            if (componentsState != null)
            {
                toRestore.isHighlighted = mainHighlightsState;
                foreach (var item in componentsState)
                {
                    item.Key.Highlighted = item.Value;
                }
            }
        }
    }

    [Header("Tags")]
    public string description;
    public int intTag = -1;

    public bool highlightOnAwake = false;
    [Space(10)]
    public HighlightableComponent[] components = new HighlightableComponent[] { };

    private bool isHighlighted;

    HighlightsState save;

    public int IntTag { get => intTag; set => intTag = value; }
    public string StringTag { get => description; set => description = value; }
    public virtual bool Highlighted
    {
        get
        {
            return isHighlighted;
        }
        set
        {
            isHighlighted = value;
            foreach (var component in components)
            {
                component.Highlighted = isHighlighted;
            }
        }
    }

    protected virtual void Awake()
    {
        if (highlightOnAwake)
        {
            Highlighted = highlightOnAwake;
        }
    }

    public virtual void SaveCurrentHighlightsState()
    {
        save = new HighlightsState(this);
    }

    public virtual void RestorePreviousHighlightsState()
    {
        if (save != null)
        {
            save.Restore(this);
        }
    }
}
