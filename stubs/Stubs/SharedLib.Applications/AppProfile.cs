// Stand-in for the shared library's application profile contract (SharedLib.Applications, outside library,
// not available): a named list of the app ids a host group may run.
namespace SharedLib.Applications
{
    public interface IAppProfile
    {
        int Id { get; }

        string Name { get; }

        IEnumerable<int> Profiles { get; }
    }
}
