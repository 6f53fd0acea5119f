using UnityEngine;

namespace PEX.Extentions
{
	public static class GameObjectExt
	{
		/// <summary>
		/// Moves the object and everything under it, canvases and renderers, to the sorting layer.
		/// </summary>
		public static void SetRenderingLayer(this GameObject go, string layerName)
		{
			foreach (Canvas c in go.GetComponentsInChildren<Canvas>(true))
				c.sortingLayerName = layerName;
			foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
				r.sortingLayerName = layerName;
		}
	}
}
