/*
 * Adds TextMeshPro labels that swap font material alongside the inherited images. Awake replaces
 * components with the result of MergeToNew over labels and the existing components before base
 * Awake runs, so the replacement is in place before highlightOnAwake is applied.
 */
using PEX.Extentions;
using System;
using TMPro;
using UnityEngine;

public class HighlightableTMPText : BasicHighlightableObject
{
    [System.Serializable]
    public new class HighlightableTextComponent : BasicHighlightableObject.HighlightableComponent
    {
        public TextMeshProUGUI[] labels;

        public override bool Highlighted
        {
            get
            {
                return base.Highlighted;
            }
            set
            {
                base.Highlighted = value;
                foreach (var item in labels)
                {
                    // Labels get the same material choice as the images. Entries must be non-null
                    // since they are not checked.
                    item.fontMaterial = value ? highlightedMaterial : regularMaterial;
                }
            }
        }
    }

    public HighlightableTextComponent[] labels;

    protected override void Awake()
    {
        if (labels != null)
        {
            components = labels.MergeToNew<BasicHighlightableObject.HighlightableComponent>(components);
        }
        base.Awake();
    }
}
