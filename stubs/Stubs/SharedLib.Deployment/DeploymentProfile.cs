// Stand-in for the shared library's deployment profile (SharedLib.Deployment, outside library, not
// available): files and registry data copied to the host before an executable runs.
namespace SharedLib.Deployment
{
    public class DeploymentProfile : IDeploymentProfile
    {
        public int ID { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public string IncludeFiles { get; set; }

        public string IncludeDirectories { get; set; }

        public string ExcludeFiles { get; set; }

        public string ExcludeDirectories { get; set; }

        public string RegistryString { get; set; }

        public int ComparisonLevel { get; set; }

        public int DeployOptions { get; set; }
    }
}
