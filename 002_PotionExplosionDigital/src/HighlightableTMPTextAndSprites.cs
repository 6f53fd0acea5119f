/*
 * Adds SpriteRenderers that swap material alongside text and images. Awake merges sprites into
 * components first, then base Awake merges labels, then the basic Awake applies highlightOnAwake,
 * so both replacements happen before the initial highlight.
 */
using PEX.Extentions;
using UnityEngine;

public class HighlightableTMPTextAndSprites : HighlightableTMPText
{
    [System.Serializable]
    public new class HighlightableSpriteComponent : BasicHighlightableObject.HighlightableComponent
    {
        public SpriteRenderer[] sprites;

        public override bool Highlighted
        {
            get
            {
                return base.Highlighted;
            }
            set
            {
                base.Highlighted = value;
                foreach (var item in sprites)
                {
                    // Sprites take the same material as the images. Entries must be non-null
                    // because they are not checked.
                    item.material = value ? highlightedMaterial : regularMaterial;
                }
            }
        }
    }

    public HighlightableSpriteComponent[] sprites;

    protected override void Awake()
    {
        if (sprites != null)
        {
            components = sprites.MergeToNew<BasicHighlightableObject.HighlightableComponent>(components);
        }
        base.Awake();
    }
}
