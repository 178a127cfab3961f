// Stand-in for CoreLib's extension methods (outside library, not available): hex text of bytes, an
// attribute on an enum value, and an age in whole years.
using System.Reflection;

namespace CoreLib;

public static class CommonExtensions
{
    public static string ToHex(this byte[] data, bool lowerCase) =>
        lowerCase ? Convert.ToHexStringLower(data) : Convert.ToHexString(data);

    public static T GetAttributeOfType<T>(this Enum value) where T : Attribute =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>()
        ?? throw new ArgumentException($"{value} has no {typeof(T).Name}.", nameof(value));

    public static int Age(this DateTime birthDate)
    {
        var today = DateTime.Today;
        var age = today.Year - birthDate.Year;
        return birthDate.Date > today.AddYears(-age) ? age - 1 : age;
    }
}
