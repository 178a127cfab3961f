// Stand-in for TransformLib's Transformation (outside library, not available): turns an object into bytes
// and back. The bytes are JSON that names the object's type, so a value read back as an interface or a
// base type comes back as the type it was written as; a type that JSON cannot write throws.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TransformLib;

public static class Transformation
{
    private const string TYPE = "$type";
    private const string VALUE = "value";

    public static byte[] Serialize(object value)
    {
        ArgumentNullException.ThrowIfNull(value);
        var type = value.GetType();
        var document = new JsonObject
        {
            [TYPE] = type.AssemblyQualifiedName,
            [VALUE] = JsonSerializer.SerializeToNode(value, type)
        };
        return JsonSerializer.SerializeToUtf8Bytes(document);
    }

    public static T DeSerialize<T>(byte[] buffer, int offset, int count)
    {
        var document = JsonNode.Parse(new ReadOnlySpan<byte>(buffer, offset, count)) as JsonObject
            ?? throw new FormatException("Not a serialized object.");
        var type = Type.GetType((string?)document[TYPE] ?? string.Empty, throwOnError: true)!;
        if (!typeof(T).IsAssignableFrom(type))
            throw new InvalidCastException($"{type} is not a {typeof(T)}.");
        return (T)JsonSerializer.Deserialize(document[VALUE], type)!;
    }

    public static T DeSerialize<T>(this byte[] buffer) => DeSerialize<T>(buffer, 0, buffer.Length);
}
