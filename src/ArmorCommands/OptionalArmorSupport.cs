/*
 * Adds meteoric steel as an extra base metal to the two Viking armor definitions, but only for
 * worlds where the add-on, the armor mod and at least one matching item exist. The meteoric steel
 * entries reuse steel's covers and trims. ForWorld checks availability piece by piece through
 * IsAvailable and returns the extended definition or the plain canonical one.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace RalvaTix.ArmorCommands;

internal static class OptionalArmorSupport
{
    internal const string MeteoricSteel = "meteoricsteel";

    /// <summary>
    /// Extended copies are built once, keyed by identifier; a definition missing from this map
    /// never gains meteoric steel.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, ArmorDefinition> ExtendedVikingDefinitions =
        new[] { ArmorDefinitions.VikingPlate, ArmorDefinitions.VikingChain }.ToFrozenDictionary(
            d => d.Identifier,
            d => Extend(d),
            StringComparer.Ordinal);

    /// <summary>
    /// Needs a "steel" entry in both cover and trim maps, because meteoric steel shares steel's
    /// values.
    /// </summary>
    private static ArmorDefinition Extend(ArmorDefinition definition) => definition with
    {
        BaseMetals = definition.BaseMetals.Append(MeteoricSteel).ToFrozenSet(StringComparer.Ordinal),
        CoversByBaseMetal = definition.CoversByBaseMetal.Append(
            new(MeteoricSteel, definition.CoversByBaseMetal["steel"])).ToFrozenDictionary(
                StringComparer.Ordinal),
        TrimsByBaseMetal = definition.TrimsByBaseMetal.Append(
            new(MeteoricSteel, definition.TrimsByBaseMetal["steel"])).ToFrozenDictionary(
                StringComparer.Ordinal),
    };

    internal static bool IsAvailable(
        ICoreAPI? api,
        ArmorDefinition definition,
        ArmorPieceDefinition piece,
        string style)
    {
        // Any missing API, non-Viking definition or disabled mod makes the piece unavailable.
        if (api is null ||
            !ExtendedVikingDefinitions.ContainsKey(definition.Identifier) ||
            !api.ModLoader.IsModEnabled(MeteoricSteel) ||
            !api.ModLoader.IsModEnabled(definition.Domain))
        {
            return false;
        }

        var code = new AssetLocation(
            definition.Domain,
            ArmorResolver.CreateItemPath(piece, style, MeteoricSteel));
        // Counts only when the world returns an item whose code equals the requested one.
        return api.World.GetItem(code)?.Code?.Equals(code) == true;
    }

    internal static ArmorDefinition ForWorld(ICoreAPI api, ArmorDefinition definition)
    {
        // Starts from the canonical entry, so an already extended definition passed in is not
        // extended twice.
        var canonical = ArmorDefinitions.All[definition.Identifier];
        if (!ExtendedVikingDefinitions.TryGetValue(canonical.Identifier, out var extended))
        {
            return canonical;
        }

        // One available style and piece combination is enough to use the extended definition for
        // the whole armor set.
        var available = canonical.Styles.Any(style =>
            canonical.PiecesByStyle[style].Any(piece =>
                IsAvailable(api, canonical, canonical.Pieces[piece], style)));
        return available ? extended : canonical;
    }
}
