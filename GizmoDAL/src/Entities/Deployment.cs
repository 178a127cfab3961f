using System;

namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// Files and registry data copied to the host before an executable runs.
    /// </summary>
    public class Deployment : EntityBase
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public string IncludeFiles { get; set; }
        public string IncludeDirectories { get; set; }
        public string ExcludeFiles { get; set; }
        public string ExcludeDirectories { get; set; }
        public string RegistryString { get; set; }
        public int ComparisonLevel { get; set; }
        public int Options { get; set; }
    }
}
