// Stand-in for the shared library's security profile contracts (SharedLib.Management, outside library, not
// available): a named profile of policies the client applies to the user session.
namespace SharedLib.Management
{
    public interface ISecurityProfile
    {
        int Id { get; }

        string Name { get; }

        IEnumerable<ISecurityPolicy> Policies { get; }
    }

    public interface ISecurityPolicy
    {
        SecurityPolicyType Type { get; }
    }
}
