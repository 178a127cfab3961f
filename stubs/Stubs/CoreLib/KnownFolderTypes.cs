// Stand-in for CoreLib's KnownFolderTypes (outside library, not available): the user folders that can be
// redirected, as flags, with each folder's known folder id and its Environment.SpecialFolder
// ((SpecialFolder)ushort.MaxValue where there is none).
namespace CoreLib;

[Flags]
public enum KnownFolderTypes
{
    Desktop = 1,
    Documents = 2,
    Pictures = 4,
    Music = 8,
    Videos = 16,
    Downloads = 32,
    Favorites = 64,
    SavedGames = 128,
    All = Desktop | Documents | Pictures | Music | Videos | Downloads | Favorites | SavedGames
}

public static class KnownFolderTypesExtensions
{
    private const Environment.SpecialFolder NONE = (Environment.SpecialFolder)ushort.MaxValue;

    public static Guid GetGuidValue(this KnownFolderTypes folder) => folder switch
    {
        KnownFolderTypes.Desktop => new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641"),
        KnownFolderTypes.Documents => new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7"),
        KnownFolderTypes.Pictures => new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB"),
        KnownFolderTypes.Music => new Guid("4BD8D571-6D19-48D3-BE97-422220080E43"),
        KnownFolderTypes.Videos => new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC"),
        KnownFolderTypes.Downloads => new Guid("374DE290-123F-4565-9164-39C4925E467B"),
        KnownFolderTypes.Favorites => new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD"),
        KnownFolderTypes.SavedGames => new Guid("4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4"),
        _ => throw new ArgumentOutOfRangeException(nameof(folder), folder, "Not a single folder.")
    };

    public static Environment.SpecialFolder GetSpecialFolderValue(this KnownFolderTypes folder) => folder switch
    {
        KnownFolderTypes.Desktop => Environment.SpecialFolder.DesktopDirectory,
        KnownFolderTypes.Documents => Environment.SpecialFolder.MyDocuments,
        KnownFolderTypes.Pictures => Environment.SpecialFolder.MyPictures,
        KnownFolderTypes.Music => Environment.SpecialFolder.MyMusic,
        KnownFolderTypes.Videos => Environment.SpecialFolder.MyVideos,
        KnownFolderTypes.Favorites => Environment.SpecialFolder.Favorites,
        _ => NONE
    };
}
