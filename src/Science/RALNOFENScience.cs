using System;
using System.Globalization;
using BGC.Users;

/// <summary>
/// The study settings of the logged-in participant, kept in the participant's data.
/// </summary>
public static class RALNOFENScience
{
    /// <summary>Name of the protocol set file (Protocols/&lt;ProtocolSet&gt;.json).</summary>
    public static string ProtocolSet
    {
        get => PlayerData.GetString("ProtocolSet", "DefaultSet");
        set => PlayerData.SetString("ProtocolSet", value);
    }

    /// <summary>The protocol of the set this participant follows.</summary>
    public static string ProtocolKey
    {
        get => PlayerData.GetString("ProtocolKey", "");
        set => PlayerData.SetString("ProtocolKey", value);
    }

    /// <summary>Whether this participant's logs are uploaded at start-up.</summary>
    public static bool PushLogs
    {
        get => PlayerData.GetBool("PushLogs", false);
        set => PlayerData.SetBool("PushLogs", value);
    }

    /// <summary>The storage the logs are uploaded to.</summary>
    public static string Organization
    {
        get => PlayerData.GetString("Organization", "");
        set => PlayerData.SetString("Organization", value);
    }

    /// <summary>The study folder the logs are uploaded to.</summary>
    public static string Study
    {
        get => PlayerData.GetString("Study", "");
        set => PlayerData.SetString("Study", value);
    }

    /// <summary>Number of sessions in the participant's protocol.</summary>
    public static int SessionCount
    {
        get => PlayerData.GetInt("SessionCount", 0);
        set => PlayerData.SetInt("SessionCount", value);
    }

    /// <summary>Set once every battery, assessment and module of the protocol is on the device.</summary>
    public static bool AllDownloaded
    {
        get => PlayerData.GetBool("AllDownloaded", false);
        set => PlayerData.SetBool("AllDownloaded", value);
    }

    /// <summary>Whether the participant has done every session of the protocol.</summary>
    public static bool GetStudyFinished(UserData userData)
    {
        // ProtocolManager keeps the participant's session under SessionNumber.
        int sessionCount = userData.GetInt("SessionCount", 0);
        return sessionCount > 0 && userData.GetInt("SessionNumber", 0) >= sessionCount;
    }

    /// <summary>When the participant may start the next session (MinValue: at once).</summary>
    public static DateTime GetLockoutRelease(UserData userData) =>
        DateTime.TryParse(userData.GetString("LockoutRelease", ""), CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind, out DateTime release) ? release : DateTime.MinValue;
}
