using System;

namespace Gizmo.DAL.Entities
{
    public class App : EntityBase
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Version { get; set; }
        public Guid Guid { get; set; }
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// Null when the release date is not known.
        /// </summary>
        public DateTime? ReleaseDate { get; set; }
        public AppOptionType Options { get; set; }
        /// <summary>
        /// An age for <see cref="AgeRatingType.Age"/>, otherwise a code of the rating system that the type names.
        /// </summary>
        public int AgeRating { get; set; }
        public AgeRatingType AgeRatingType { get; set; }
        public int AppCategoryId { get; set; }
        public int? DeveloperId { get; set; }
        public int? PublisherId { get; set; }
        public virtual AppEnterprise Developer { get; set; }
        public virtual AppEnterprise Publisher { get; set; }
    }

    /// <summary>
    /// A developer or publisher of apps.
    /// </summary>
    public class AppEnterprise : EntityBase
    {
        public string Name { get; set; }
    }

    public class AppCategory : EntityBase
    {
    }

    public class AppLink : EntityBase
    {
    }
}
