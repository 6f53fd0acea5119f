/*
 * Drag-origin codes. Storages and Flask share BrewSources' values, and Depot adds 3.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public struct DragSources {
	public const int Storages = 0;

	public const int Flask = 1;

	public const int Depot = 3;
}
