/*
 * Plain data with no checks, so any value, including null patterns, is stored as given.
 */
using System;
using SharedLib;

namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// A user's files or folders that are kept between sessions.
    /// </summary>
    public class PersonalFile : EntityBase
    {
        public string Name { get; set; }
        public string Caption { get; set; }
        public bool Accessible { get; set; }
        public Guid Guid { get; set; }
        public PersonalUserFileType Type { get; set; }
        public string Source { get; set; }
        public long MaxQuota { get; set; }
        public int CompressionLevel { get; set; }
        /// <summary>
        /// A new entity's Activation is 0, StartImmediately, until it is set.
        /// </summary>
        public PersonalFileActivationType Activation { get; set; }
        /// <summary>
        /// A flags value; for example 5 combines CleanUp (1) and IncludeSubfolders (4).
        /// </summary>
        public PersonalUserFileOptionType Options { get; set; }
        public string IncludeFiles { get; set; }
        public string IncludeDirectories { get; set; }
        public string ExcludeFiles { get; set; }
        public string ExcludeDirectories { get; set; }
    }
}
