using System;

/// <summary>
/// An attribute flagging a field as local or not.
/// </summary>
[AttributeUsage(AttributeTargets.Field,
	AllowMultiple = false)]
public class CodyV3Parameter : Attribute
{
	public bool isLocal;
	
	/// <summary>
	/// Marks a field as local when true; only one flag is allowed per field.
	/// </summary>
	public CodyV3Parameter(bool isLocal)
	{
		this.isLocal = isLocal;
	}
}
