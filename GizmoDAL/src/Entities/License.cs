using System;
using System.Collections.Generic;

namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// A licence pool managed by a plugin, with its keys.
    /// </summary>
    public class License : EntityBase
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }
        public string Plugin { get; set; }
        public string Assembly { get; set; }
        /// <summary>
        /// The plugin's settings, serialized.
        /// </summary>
        public byte[] Settings { get; set; }
        public virtual ICollection<LicenseKey> LicenseKeys { get; set; } = new List<LicenseKey>();
    }

    public class LicenseKey : EntityBase
    {
        public Guid Guid { get; set; }
        public string Comment { get; set; }
        public bool IsEnabled { get; set; }
        /// <summary>
        /// The key, serialized.
        /// </summary>
        public byte[] Value { get; set; }
    }
}
