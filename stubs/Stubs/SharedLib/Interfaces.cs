// Stand-in for the shared library's contracts (SharedLib, outside library, not available): a restriction the
// client applies, a deployment profile and the sync information of an execution context.
namespace SharedLib
{
    public interface IRestriction
    {
    }

    public interface IDeploymentProfile
    {
    }

    public interface IExecutionContextSyncInfo
    {
    }
}
