// Stand-in for the shared library's application types (SharedLib.Applications, outside library, not
// available): an application and its executable with what the executable needs to run (disc images,
// personal files, deployments, licences and tasks), as the client builds them from the server's entities.
using IntegrationLib;
using SharedLib.Deployment;

namespace SharedLib.Applications
{
    public class ApplicationProfile
    {
        public int ID { get; set; }

        public Guid Guid { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public DateTime AddDate { get; set; }

        public DateTime ReleaseDate { get; set; }

        public bool HaltOnError { get; set; }

        public int AgeRating { get; set; }

        public int Category { get; set; }

        public int Developer { get; set; }

        public int Publisher { get; set; }

        public string DeveloperName { get; set; }

        public string PublisherName { get; set; }
    }

    public class VisualOptions
    {
        public string Caption { get; set; }

        public string Description { get; set; }

        public bool Accessible { get; set; }
    }

    public class Executable
    {
        public int ID { get; set; }

        public string ExecutableName { get; set; }

        public string ExecutablePath { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public int RunMode { get; set; }

        public int Modes { get; set; }

        public int ReservationType { get; set; }

        public bool AutoLaunch { get; set; }

        public bool KillChildren { get; set; }

        public bool MonitorChildren { get; set; }

        public bool MultiRun { get; set; }

        public bool ShellExecute { get; set; }

        public ExecutableOptionType Options { get; set; }

        public VisualOptions VisualOptions { get; } = new();

        public List<CDImage> VirtualImages { get; } = new();

        public List<PersonalUserFile> PersonalUserFiles { get; } = new();

        public List<DeploymentProfile> DeploymentProfiles { get; } = new();

        public List<LicenseProfile> LicenseProfiles { get; } = new();

        public List<SharedLib.Tasks.Task> Tasks { get; } = new();
    }

    /// <summary>
    /// A user's folder or file kept between sessions.
    /// </summary>
    public class PersonalUserFile
    {
        public int ID { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public PersonalUserFileType Type { get; set; }

        public string SourcePath { get; set; }

        public long MaxQuota { get; set; }

        public int CompressionLevel { get; set; }

        public bool CleanUp { get; set; }

        public bool IsStorable { get; set; }

        public ActivationType ActivationType { get; set; }

        public ActivationType DeactivationType { get; set; }

        public string IncludeFiles { get; set; }

        public string IncludeDirectories { get; set; }

        public bool IncludeSubDirectories { get; set; }

        public string ExcludeFiles { get; set; }

        public string ExcludeDirectories { get; set; }

        public VisualOptions VisualOptions { get; } = new();
    }

    /// <summary>
    /// A disc image mounted while an executable runs.
    /// </summary>
    public class CDImage
    {
        public int ID { get; set; }

        public string CDImagePath { get; set; }

        public MountOptions MountOptions { get; set; }
    }

    /// <summary>
    /// Holds the members of <see cref="MountOptions"/>; a type cannot declare a member of its own name, and
    /// the client names both the type and its MountOptions value.
    /// </summary>
    public class MountOptionsBase
    {
        public int ID { get; set; }

        public int DeviceID { get; set; }

        public int MountOptions { get; set; }

        public bool CheckExitCode { get; set; }
    }

    public class MountOptions : MountOptionsBase
    {
    }

    /// <summary>
    /// A licence pool of an executable, managed by a plugin.
    /// </summary>
    public class LicenseProfile
    {
        public int ID { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string ManagerPlugin { get; set; }

        public string PluginAssembly { get; set; }

        public IPluginSettings PluginSettings { get; set; }

        public List<ApplicationLicense> Licenses { get; } = new();
    }

    public class ApplicationLicense
    {
        public int ID { get; set; }

        public Guid Guid { get; set; }

        public string Comment { get; set; }

        public IApplicationLicenseKey Key { get; set; }
    }
}
