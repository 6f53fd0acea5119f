using System;
using System.Text;
using UnityEngine;
using LSA.Logic.GenericInfrastructure;
using PotionExplosionDigital.Rules;

/// <summary>
/// Contains the special diagnose tools for the game.
/// It has a productionLogReceived delegate which outputs the same as a Debug.Log call would.
/// It filters logs by layer, and it allows to print any array in logs in a short and clear way without
/// having to dig into the Unity inspector.
/// </summary>
public static class PEXDebug
{
	#region LayerTag enum

	[Flags]
	public enum LayerTag
	{
		NONE			= 0,
		LOGIC   		= 1, // 2^0, binary: 0000 0000 0000 0001
		BRIDGE			= 2, // 2^1, binary: 0000 0000 0000 0010
		GRAPHIC 		= 4, // 2^2, binary: 0000 0000 0000 0100
		NETWORK			= 8, // 2^3, binary: 0000 0000 0000 1000

		FLOW			= 16,  // 2^4, binary: 0000 0000 0001 0000

		TECHNICAL		= 32,  // 2^5, binary: 0000 0000 0010 0000
		GRAPHIC_OUT		= 64,  // 2^6, binary: 0000 0000 0100 0000
		
		LOBBY_ONLINE	= 128, // 2^7, binary: 0000 0000 1000 0000

		TUTORIAL        = 256, // 2^8, binary: 0000 0001 0000 0000

		ALL				= 65535
	}

	public enum PEXPotionsDescriptions
	{
		PotionOfWisdom 				= 1,
		ElixirOfBlindLove 			= 2,
		PotionOfMagneticalAttraction 	= 3,
		PotionOfPrismaticJoy 		= 4,
		AbyssalDraft				= 5,

		SandsOfTime					= 6,
		BalmOfUttermostStickiness	= 7,

		FilterOfLavamancing			= 8
	}

	public enum PEXIngredientsDescriptions
	{
		Yellow = 0,
		Blue = 1,
		Black = 2,
		Red = 3,
		Empty = 15
	}

	#endregion

	#region Behavior methods

	public static Action<string> productionLogReceived = null;

	// Sets the layer for log filtering
	public static PEXDebug.LayerTag ActiveLogLayers 
	{
		get;
		set;
	}

	public static void ProdLog(string format,  params object[] line)
	{		
		string logMessage = string.Format(format, line);

		// Display on Editor.
		Debug.Log(logMessage);
		
		// Call event elsewhere
		if (productionLogReceived != null)
			productionLogReceived(logMessage);
	}

	static public void StackLog()
	{
	}

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void BLLog(string format,  params object[] line)
	{
#if PEXLOG_ACTIVE
		LTLog(PEXDebug.LayerTag.BRIDGE, format, line);
#endif
	}

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void GLLog(string format,  params object[] line)
	{
#if PEXLOG_ACTIVE
		LTLog(PEXDebug.LayerTag.GRAPHIC, format, line);
#endif
	}

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void NLLog(string format,  params object[] line)
	{
#if PEXLOG_ACTIVE
		LTLog(PEXDebug.LayerTag.NETWORK, format, line);
#endif
	}

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void FLLog(string format,  params object[] line)
	{
#if PEXLOG_ACTIVE
		LTLog(PEXDebug.LayerTag.FLOW, format, line);
#endif
	}

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void TLLog(string format,  params object[] line)
	{
#if PEXLOG_ACTIVE
		LTLog(PEXDebug.LayerTag.TECHNICAL, format, line);
#endif
	}

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void LTLog(PEXDebug.LayerTag layerTag, string format,  params object[] line)
	{
#if PEXLOG_ACTIVE
		if (PEXDebug.ActiveLogLayers != PEXDebug.LayerTag.NONE && (PEXDebug.ActiveLogLayers & layerTag) != PEXDebug.LayerTag.NONE)
		{
			PEXDebug.ProdLog(format, line);
		}
#endif
	}

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void LTLog<T>(PEXDebug.LayerTag layerTag, string title, T[] array)
	{
#if PEXLOG_ACTIVE
		if (PEXDebug.ActiveLogLayers != PEXDebug.LayerTag.NONE && (PEXDebug.ActiveLogLayers & layerTag) != PEXDebug.LayerTag.NONE)
		{
			PEXDebug.ProdLog(LogToString(title, array));
		}
#endif
	}

	#region not Layered
	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void Log(string format, params object[] line)
	{
#if PEXLOG_ACTIVE
		PEXDebug.ProdLog(format, line);
#endif
	}

	// Vector3 log.
	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void Log(string title, Vector3 v)
	{
#if PEXLOG_ACTIVE
		PEXDebug.ProdLog("{0} [{1},{2},{3}]", title, v.x, v.y, v.z);
#endif
	}

	// Rect log.
	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void Log(string title, Rect r)
	{
#if PEXLOG_ACTIVE
		PEXDebug.ProdLog("{0} [x:{1},y:{2},width:{3},height:{4}]", title, r.x, r.y, r.width, r.height);
#endif
	}
	#endregion

	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void WLog(string format, params object[] line) 		// Warning logs.
	{
#if PEXLOG_ACTIVE
		Debug.LogWarning(string.Format(format, line));
#endif
	}
	
	#region Log Array of Something Methods

	// Array log (Template class needed).
	[System.Diagnostics.Conditional("PEXLOG_ACTIVE")]
	static public void Log<T>(string title, T[] array)
	{
#if PEXLOG_ACTIVE
		PEXDebug.ProdLog(LogToString(title,array));
#endif
	}

	public static string LogToString<T>(string title, T[] array)
	{
		StringBuilder arrayLog = new StringBuilder();
		
		arrayLog.AppendFormat("{0} [", title);
		
		foreach (T t in array)
			arrayLog.AppendFormat("{0},", t);
		
		// Last "," replaced by end of array char.
		if (array.Length == 0)
			arrayLog.Append(']');
		else
			arrayLog.Replace(',', ']', arrayLog.Length - 1, 1);
		
		return arrayLog.ToString(); 
	}
	#endregion
	#endregion
}
