namespace PotionExplosionDigital.Protobuf
{
	/// <summary>
	/// A played move: the reconnection replays it and a resumed match applies it, so both names share one value.
	/// </summary>
	public enum EventPurpose
	{
		INGAME = 0,
		REPLAY = 0
	}
}
