/*
 * Stand-in for the game's attribute trees and JSON attributes (Vintagestory.API.Datastructures):
 * string values in a tree by key, and a wrapper over Newtonsoft's JToken that reads missing keys
 * as empty.
 */
using Newtonsoft.Json.Linq;

namespace Vintagestory.API.Datastructures;

public interface IAttribute;

public sealed record StringAttribute(string Value) : IAttribute
{
    public override string ToString() => Value;
}

public interface ITreeAttribute : IAttribute
{
    IAttribute this[string key] { get; set; }
    string GetString(string key);
}

public sealed class TreeAttribute : ITreeAttribute
{
    private readonly Dictionary<string, IAttribute> values = [];
    public IAttribute this[string key] { get => values.GetValueOrDefault(key); set => values[key] = value; }
    public string GetString(string key) => (values.GetValueOrDefault(key) as StringAttribute)?.Value;
    public void SetString(string key, string value) => values[key] = new StringAttribute(value);
    public override string ToString() => string.Join(", ", values.Select(pair => $"{pair.Key}={pair.Value}"));
}

public sealed class JsonObject(JToken token)
{
    public JsonObject this[string key] => new((token as JObject)?[key]);
    public bool AsBool(bool defaultValue = false) => token?.Type == JTokenType.Boolean ? token.Value<bool>() : defaultValue;
}
