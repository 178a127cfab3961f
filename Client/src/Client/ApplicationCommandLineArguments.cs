namespace Client;

/// <summary>
/// Command line switches of the client, compared ignoring case.
/// </summary>
public static class ApplicationCommandLineArguments
{
    public const string UNINST = "-uninst";

    public const string UNLOCK = "-unlock";

    public const string LOGIN = "-login";
}
