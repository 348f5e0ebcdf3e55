/// <summary>
/// How the program is known to the study server.
/// </summary>
public static class RALNOFENServer
{
    /// <summary>The name the server files the program's users and studies under.</summary>
    public const string GameName = "RALNOFENScience";
}
