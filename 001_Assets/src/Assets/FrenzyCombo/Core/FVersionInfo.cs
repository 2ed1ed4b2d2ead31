using System;

// The build's version, build number and keys. Init reads them from the config settings (GameConfig, after
// FApp.ParseConfigs): VersionString, BuildNumber, BuildVariant, FacebookAppID, GooglePlayPublicKey. The platform
// may also send the version and build number later through FPluginRelay (SetVersionString, SetBuildNumber).
public class FVersionInfo
{
    protected static string mVersionString = string.Empty;

    public static string BuildNumber { get; protected set; }

    // The build number's last number ("1.4.321" gives 321); -1 until it is known.
    public static int CoreBuildNumber { get; protected set; }

    public static string BuildVariant { get; protected set; }

    public static string FacebookAppID { get; protected set; }

    public static string GooglePlayPublicKey { get; protected set; }

    static FVersionInfo()
    {
        CoreBuildNumber = -1;
    }

    public static void Init()
    {
        SetVersionString(FConfig.GetString("VersionString"));
        SetBuildNumber(FConfig.GetString("BuildNumber"));
        BuildVariant = FConfig.GetString("BuildVariant") ?? string.Empty;
        FacebookAppID = FConfig.GetString("FacebookAppID") ?? string.Empty;
        GooglePlayPublicKey = FConfig.GetString("GooglePlayPublicKey") ?? string.Empty;
    }

    public static string GetVersionString()
    {
        return mVersionString;
    }

    public static void SetVersionString(string versionStr)
    {
        mVersionString = versionStr ?? string.Empty;
    }

    public static void SetBuildNumber(string buildNumberStr)
    {
        BuildNumber = buildNumberStr ?? string.Empty;
        string[] parts = BuildNumber.Split('.');
        CoreBuildNumber = FParse.Int(parts[parts.Length - 1], -1);
    }

    // Shows a rewarded video ad; none can be shown on this machine, so FPluginRelay.VungleCallBack never comes.
    public static void ShowVungle()
    {
    }
}
