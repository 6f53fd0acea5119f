/*
 * Two integer codes for a brew source: storages is 0 and flask is 1.
 */
using UnityEngine;

public struct BrewSources {
	public const int Storages = 0;

	public const int Flask = 1;
}
