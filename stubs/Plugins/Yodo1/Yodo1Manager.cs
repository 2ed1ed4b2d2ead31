// Stand-in for the Yodo1 SDK's Yodo1Manager (the Chinese-market SDK is not here): the language and region
// checks answer from the machine's current culture; there are no ads to show.
using System.Globalization;
using UnityEngine;

public class Yodo1Manager : MonoBehaviour
{
	// Simplified Chinese (mainland, Singapore), the language of the Chinese social networks.
	public static bool IsLanguageChinese()
	{
		string name = CultureInfo.CurrentCulture.Name;
		return name == "zh" || name.StartsWith("zh-Hans") || name == "zh-CN" || name == "zh-SG";
	}

	// Any written Chinese, simplified or traditional.
	public static bool IsLanguageChinese2()
	{
		return CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "zh";
	}

	// The region is mainland China.
	public static bool IsLocalChinese()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		return !culture.IsNeutralCulture && culture.Name != "" && new RegionInfo(culture.Name).TwoLetterISORegionName == "CN";
	}

	// Shows an interstitial ad: there is none.
	public static void AdInstlShow() { }
}
