/*
 * Detects TV platforms at runtime: tvOS counts as Apple TV, and Android devices whose model string
 * begins with "Amazon AFT" count as Fire TV.
 */
using System;
using UnityEngine;

namespace AmazonFireTV
{
	public static class Platform
	{
		public static bool AnyTV
		{
			get
			{
				return AppleTV || AmazonFireTV;
			}
		}

		public static bool AppleTV
		{
			get
			{
				return Application.platform == RuntimePlatform.tvOS;
			}
		}

		public static bool AmazonFireTV
		{
			get
			{
				return Application.platform == RuntimePlatform.Android &&
					SystemInfo.deviceModel.StartsWith ("Amazon AFT");
			}
		}
	}
}
