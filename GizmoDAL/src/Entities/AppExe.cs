using System.Collections.Generic;
using SharedLib;

namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// An executable of an app, with what it needs to run: disc images, personal files, deployments, licences and tasks.
    /// </summary>
    public class AppExe : EntityBase
    {
        public string Caption { get; set; }
        public string Description { get; set; }
        public string ExecutablePath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public int RunMode { get; set; }
        public int Modes { get; set; }
        public int ReservationType { get; set; }
        public bool Accessible { get; set; }
        public ExecutableOptionType Options { get; set; }
        public virtual App App { get; set; }
        public virtual ICollection<AppExeCdImage> AppExeCdImages { get; set; } = new List<AppExeCdImage>();
        public virtual ICollection<AppExePersonalFile> PersonalFiles { get; set; } = new List<AppExePersonalFile>();
        public virtual ICollection<AppExeDeployment> Deployments { get; set; } = new List<AppExeDeployment>();
        public virtual ICollection<AppExeLicense> Licenses { get; set; } = new List<AppExeLicense>();
        public virtual ICollection<AppExeTask> Tasks { get; set; } = new List<AppExeTask>();
    }

    public class AppExeCdImage : EntityBase
    {
        public string Path { get; set; }
        /// <summary>
        /// A device number as text; text that is not a number leaves the default device.
        /// </summary>
        public string DeviceId { get; set; }
        public int MountOptions { get; set; }
        public bool CheckExitCode { get; set; }
    }

    /// <summary>
    /// The links from an executable to its personal files, deployments and licences, applied in <c>UseOrder</c>.
    /// </summary>
    public class AppExePersonalFile
    {
        public int PersonalFileId { get; set; }
        public int UseOrder { get; set; }
        public virtual PersonalFile PersonalFile { get; set; }
    }

    public class AppExeDeployment
    {
        public int UseOrder { get; set; }
        public virtual Deployment Deployment { get; set; }
    }

    public class AppExeLicense
    {
        public int UseOrder { get; set; }
        public virtual License License { get; set; }
    }

    /// <summary>
    /// A task run for an executable; what it does is in <see cref="TaskBase"/>.
    /// </summary>
    public class AppExeTask : EntityBase
    {
        public int UseOrder { get; set; }
        public bool IsEnabled { get; set; }
        public ActivationType Activation { get; set; }
        public virtual TaskBase TaskBase { get; set; }
    }
}
