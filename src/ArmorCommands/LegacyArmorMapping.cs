#nullable enable

using System.Collections.Generic;

namespace RalvaTix.ArmorCommands;

/// <summary>
/// Maps a legacy armor item to its resolved armor, variant attributes,
/// layered texture state, and three-color state.
/// </summary>
internal sealed record LegacyArmorMapping(
    ResolvedArmor Armor,
    IReadOnlyDictionary<string, string> Variants,
    LayeredArmorState Layered,
    ThreeColorArmorState ThreeColor,
    string? UnsupportedReason = null);
