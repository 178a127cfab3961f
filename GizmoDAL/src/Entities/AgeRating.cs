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
        [AgeRating(Age = 3)]
        PEGI3,
        [AgeRating(Age = 7)]
        PEGI7,
        [AgeRating(Age = 12)]
        PEGI12,
        [AgeRating(Age = 16)]
        PEGI16,
        [AgeRating(Age = 18)]
        PEGI18,
    }

    /// <summary>
    /// ESRB rating codes; each code carries its minimum age in an <see cref="AgeRatingAttribute"/>.
    /// </summary>
    public enum ESRB
    {
        [AgeRating(Age = 3)]
        EarlyChildhood,
        [AgeRating(Age = 6)]
        Everyone,
        [AgeRating(Age = 10)]
        EveryoneTenPlus,
        [AgeRating(Age = 13)]
        Teen,
        [AgeRating(Age = 17)]
        Mature,
        [AgeRating(Age = 18)]
        AdultsOnly,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AgeRatingAttribute : Attribute
    {
        public uint Age { get; set; }
    }
}
