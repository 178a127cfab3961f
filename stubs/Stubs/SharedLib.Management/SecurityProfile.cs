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

    /// <summary>
    /// A policy is a restriction the client applies while the profile is in force.
    /// </summary>
    public interface ISecurityPolicy : IRestriction
    {
        SecurityPolicyType Type { get; }
    }
}
