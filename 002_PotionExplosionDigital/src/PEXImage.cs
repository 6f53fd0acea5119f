/*
 * Serializable wrapper around a SpriteRenderer that passes sprite and color reads and writes
 * straight to the renderer and exposes its GameObject; each member dereferences renderer, so it
 * must be set before use.
 */
using UnityEngine;

[System.Serializable]
public class PEXImage
{
    public SpriteRenderer renderer;

    public Sprite sprite
    {
        get
        {
            return renderer.sprite;
        }
        set
        {
            renderer.sprite = value;
        }
    }

    public Color color
    {
        get
        {
            return renderer.color;
        }
        set
        {
            renderer.color = value;
        }
    }

    public GameObject gameObject
    {
        get 
        {
            return this.renderer.gameObject;
        }
    }

}
