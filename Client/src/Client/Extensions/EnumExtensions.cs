using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The single-bit flags set in <paramref name="value"/>, e.g. Desktop and Music for Desktop | Music.
    /// </summary>
    public static IEnumerable<T> GetIndividualFlags<T>(this T value) where T : struct, Enum
    {
        return Enum.GetValues<T>().Where(flag =>
        {
            var bits = System.Convert.ToUInt64(flag);
            return bits != 0 && (bits & (bits - 1)) == 0 && value.HasFlag(flag);
        });
    }
}
