using System;

namespace Gizmo.DAL.Entities
{
    /// <summary>
    /// How <see cref="App.AgeRating"/> is read: an age, or a code of the PEGI or ESRB rating system.
    /// </summary>
    public enum AgeRatingType
    {
        None = 0,
        Age = 1,
        PlayingEdge = 2,
        EntertainmentSoftwareRatingBoard = 3,
    }

    /// <summary>
    /// PEGI rating codes; each code carries its minimum age in an <see cref="AgeRatingAttribute"/>.
    /// </summary>
    public enum PEGI
    {
    }

    /// <summary>
    /// ESRB rating codes; each code carries its minimum age in an <see cref="AgeRatingAttribute"/>.
    /// </summary>
    public enum ESRB
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AgeRatingAttribute : Attribute
    {
        public uint Age { get; set; }
    }
}
