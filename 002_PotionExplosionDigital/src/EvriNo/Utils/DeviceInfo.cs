/*
 * Reads Unity's Screen values to classify the device by physical screen height and by aspect
 * ratio, then picks phone or tablet resource paths from that class. GetDeviceCategory feeds the
 * two path helpers and IsIPhoneStyleScreen, and each call reads the screen again, so nothing is
 * cached.
 */
namespace EvriNo.Utils
{
	using UnityEngine;

	public static class DeviceInfo
	{
		public enum DeviceCategory
		{
			unknown,
			phone,
			phablet,
			tablet,
			desktop
		}

		public enum RatioCategory
		{
			unknown,
			r916,
			r1016,
			r23,
			r34
		}

		public const float InchToCm = 2.54f;

		public static float DPI
		{
			get { return Screen.dpi; }
		}

		public static float Aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}
		
		public static Vector2 GetScreenPhysicalSize()
		{
			return new Vector2(Screen.currentResolution.width / Screen.dpi * InchToCm, Screen.currentResolution.height / Screen.dpi * InchToCm);
		}

		public static DeviceCategory GetDeviceCategory()
		{
			// Height in centimetres is pixels divided by dots per inch. For example, 2048 px at
			// 264 dpi is 7.76 in, about 19.7 cm, so tablet; 1136 px at 326 dpi is about 8.85 cm,
			// so phablet. A dpi of zero gives a positive infinity and therefore tablet.
			float size = Screen.currentResolution.height / Screen.dpi * InchToCm;
			if (size >= 12)
			{
				return DeviceCategory.tablet;
			}
			else if (size >= 6)
			{
				return DeviceCategory.phablet;
			}
			else if (size > 0)
			{
				return DeviceCategory.phone;
			}
			return DeviceCategory.unknown;
		}

		public static RatioCategory ScreenRatioCategory
		{
			get
			{
				float aspect = Aspect;
				Debug.Log(string.Format("{0} - ASPECT is {1} [{2},{3}]", "ScreenRatioCategory", aspect, Screen.width, Screen.height));
				// The thresholds are checked in ascending order, so each branch covers the band
				// just above the previous one. For example, 1080x1920 gives 0.5625, which is r916;
				// 768x1024 gives 0.75, which is r34; any landscape aspect above 1 is unknown.
				if (aspect < 0.6f)
				{
					return RatioCategory.r916;
				}
				else if (aspect < 0.640f)
				{
					return RatioCategory.r1016;
				}
				else if (aspect < 0.7f)
				{
					return RatioCategory.r23;
				}
				else if (aspect < 0.76f)
				{
					return RatioCategory.r34;
				}
				return RatioCategory.unknown;
			}
		}

		public static string GetDeviceDependentPrefabLoadPath(string commonPath, string namePrefix)
		{
			switch (GetDeviceCategory())
			{
				case DeviceCategory.phone:
					return commonPath + @"/Phone/" + namePrefix + "_phone";
				// Every category except phone, including unknown, uses the tablet variant.
				case DeviceCategory.unknown:
				case DeviceCategory.phablet:
				case DeviceCategory.tablet:
				case DeviceCategory.desktop:
					return commonPath + @"/Tablet/" + namePrefix + "_tablet";
			}
			return null;
		}

		public static string AppendDeviceDependentSuffix(string path)
		{
			switch (GetDeviceCategory())
			{
				case DeviceCategory.phone:
					return path + "_phone";
				case DeviceCategory.unknown:
				case DeviceCategory.phablet:
				case DeviceCategory.tablet:
				case DeviceCategory.desktop:
					return path + "_tablet";
			}
			return path;
		}

		public static bool IsIPhoneStyleScreen()
		{
			DeviceCategory cat = GetDeviceCategory();
			return cat == DeviceCategory.phone || cat == DeviceCategory.phablet;
		}
	}
}
