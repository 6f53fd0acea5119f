/*
 * A ScriptableObject asset holding 2D anchor points, read by index through its indexer.
 */
using UnityEngine;

public class PopupAnchorPointList : ScriptableObject
{
	public Vector2[] anchorList;
    
    public Vector2 this[int key]
    {
    	get
    	{
			return anchorList[key];
    	}
    }
}
