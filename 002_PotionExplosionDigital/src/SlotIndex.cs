/// <summary>
/// A place in the dispenser: track and row (row 0 is the bottom). Equal when both are equal.
/// </summary>
public struct SlotIndex
{
	public int track;
	public int row;

	public static bool operator ==(SlotIndex a, SlotIndex b)
	{
		return a.track == b.track && a.row == b.row;
	}

	public static bool operator !=(SlotIndex a, SlotIndex b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return obj is SlotIndex && this == (SlotIndex)obj;
	}

	public override int GetHashCode()
	{
		return track * 397 ^ row;
	}
}
