/*
 * Wraps every SpriteRenderer on a component and its children in a new PEXImage, one per renderer,
 * in the order GetComponentsInChildren returns them.
 */
using UnityEngine;

public static class ComponentExt 
{
	public static PEXImage[] GetPEXImagesInChildren(this Component cmp)
	{
        SpriteRenderer[] rends = cmp.GetComponentsInChildren<SpriteRenderer>();
        PEXImage[] images = new PEXImage[rends.Length];

        for (int i = 0; i < rends.Length; ++i)
        {
            images[i] = new PEXImage()
            {
                renderer = rends[i]
            };
        }

        return images;
	}
}
