/*
 * Checks armor attribute states against the catalogue. A layered armor holds a cover, a trim, a
 * decoration and its colour for each piece; a three-colour armor holds three colours. The "types"
 * tree of a stack keys each value by its variant group code, such as "coverhead" or "color2legs".
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace RalvaTix.ArmorCommands;

/// <summary>
/// Cover, Trim, Decoration and Color are written and read in this order under the keys cover,
/// strip, decoration and color, so Trim lives under "strip" plus the piece, for example
/// "striphead".
/// </summary>
internal sealed record LayeredArmorState(string Cover, string Trim, string Decoration, string Color);

internal sealed record ThreeColorArmorState(string First, string Second, string Third);

internal sealed record ArmorCompatibilityResult(ArmorCompatibilityIssue Issue)
{
    internal bool Allowed => Issue == ArmorCompatibilityIssue.None;
}

internal static class ArmorCompatibility
{
    private static readonly string[] LayeredKeys = ["cover", "strip", "decoration", "color"];
    private static readonly string[] ThreeColorKeys = ["color1", "color2", "color3"];

    /// <summary>
    /// Null becomes an empty string, so callers never compare against null; " Steel " becomes
    /// "steel".
    /// </summary>
    internal static string Normalize(string? value) => value?.Trim().ToLowerInvariant() ?? "";

    /// <summary>
    /// Also drops spaces, hyphens and underscores, so "Meteoric-Steel" becomes "meteoric-steel" and
    /// then "meteoricsteel".
    /// </summary>
    internal static string NormalizeMetal(string? value) => string.Concat(Normalize(value).Where(c => c is not (' ' or '-' or '_')));

    internal static TreeAttribute CreateLayeredTypes(string piece, LayeredArmorState state)
        => Types(piece, LayeredKeys, [state.Cover, state.Trim, state.Decoration, state.Color]);

    internal static TreeAttribute CreateThreeColorTypes(string piece, ThreeColorArmorState state)
        => Types(piece, ThreeColorKeys, [state.First, state.Second, state.Third]);

    private static TreeAttribute Types(string piece, string[] keys, string[] values)
    {
        var types = new TreeAttribute();
        // The piece is appended to each key, and values are matched to keys by index: keys color1
        // to color3 with piece "legs" give color1legs, color2legs and color3legs.
        for (int i = 0; i < keys.Length; i++) types.SetString(keys[i] + piece, values[i]);
        return types;
    }

    /// <summary>"none" takes only the colour "none"; a real decoration takes any other colour.</summary>
    internal static IEnumerable<string> GetValidDecorationColors(ResolvedArmor armor, string decoration)
        => decoration == "none" ? ["none"] : armor.Decorations.Contains(decoration) ? armor.Definition.Colors.Where(c => c != "none") : [];

    /// <summary>
    /// The checks run in order and the first failure wins. The schema test comes first, so the
    /// empty cover and trim tables of a three-colour armor are never indexed, which would throw.
    /// For example, decoration "none" with colour "red" passes the colour list but fails the
    /// pairing, giving InvalidDecorationColorPairing.
    /// </summary>
    internal static ArmorCompatibilityResult ValidateFinalLayered(ResolvedArmor armor, LayeredArmorState state) => new(
        armor.Definition.Schema != ArmorAttributeSchema.Layered ? ArmorCompatibilityIssue.SchemaMismatch
        : !armor.Definition.CoversByBaseMetal[armor.BaseMetal].Contains(state.Cover) ? ArmorCompatibilityIssue.InvalidCover
        : !armor.Definition.TrimsByBaseMetal[armor.BaseMetal].Contains(state.Trim) ? ArmorCompatibilityIssue.InvalidTrim
        : !armor.Decorations.Contains(state.Decoration) ? ArmorCompatibilityIssue.InvalidDecoration
        : !armor.Definition.Colors.Contains(state.Color) ? ArmorCompatibilityIssue.InvalidDecorationColor
        : !GetValidDecorationColors(armor, state.Decoration).Contains(state.Color) ? ArmorCompatibilityIssue.InvalidDecorationColorPairing
        : ArmorCompatibilityIssue.None);

    /// <summary>
    /// The types value is set from the stack before any check, so callers get the tree whenever the
    /// stack has one, even when an issue is returned.
    /// </summary>
    internal static ArmorCompatibilityResult ValidateStateContainer(ItemStack stack, ResolvedArmor armor, out ITreeAttribute? types)
    {
        types = stack.Attributes["types"] as ITreeAttribute;
        bool layered = armor.Definition.Schema == ArmorAttributeSchema.Layered;
        // The value is copied to a local because a lambda may not capture an out parameter. A
        // missing or non-tree "types" entry leaves it null, so every lookup gives null.
        var tree = types;
        string?[] values = [.. (layered ? LayeredKeys : ThreeColorKeys).Select(key => tree?.GetString(key + armor.Piece))];
        // Any missing key stops here as MalformedArmorState, before any value is checked against
        // the catalogue.
        if (values.Contains(null)) return new(ArmorCompatibilityIssue.MalformedArmorState);
        // Three-colour values only need to be known colours and carry no pairing rule, so red,
        // red, red passes.
        return layered
            ? ValidateFinalLayered(armor, new(values[0]!, values[1]!, values[2]!, values[3]!))
            : new(values.All(armor.Definition.Colors.Contains) ? ArmorCompatibilityIssue.None : ArmorCompatibilityIssue.InvalidThreeColorValue);
    }
}
