/*
 * Decides whether an armor stack's attribute variant is valid and can be rendered. The constructor
 * takes the item's creative-stack variant rules and its attribute rendering interface, and throws
 * if either is missing. Accepts runs cheap checks first and stops at the first failure:
 * compatibility validation, a state for every variant group, skip rules, then allowed rules. After
 * that it checks that every shape and texture file resolved for the variant exists. Asset lookups
 * are cached per instance, so reusing one instance across many stacks avoids repeated lookups.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using AttributeRenderingLibrary;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.ServerMods;

namespace RalvaTix.ArmorCommands;

internal sealed class ArmorSpeedItemRules
{
    private readonly CollectibleBehaviorGenerateCreativeStacks variants;
    private readonly IShapeTexturesFromAttributes rendering;
    private readonly ICoreAPI api;
    private readonly Dictionary<AssetLocation, bool> assets = new();

    internal ArmorSpeedItemRules(Item item, ICoreAPI api)
    {
        this.api = api;
        variants = item.GetCollectibleBehavior<CollectibleBehaviorGenerateCreativeStacks>(true)
            ?? throw new InvalidOperationException($"'{item.Code}' has no loaded attribute variant rules.");
        rendering = item.GetCollectibleInterface<IShapeTexturesFromAttributes>()
            ?? throw new InvalidOperationException($"'{item.Code}' has no attribute rendering behavior.");
    }

    /// <summary>
    /// Returns the canonical values that the group with this code also lists, in canonical order,
    /// or nothing if there is no such group or it has no states; SingleOrDefault throws if two
    /// groups share the code.
    /// </summary>
    internal IEnumerable<string> Values(string key, IEnumerable<string> canonical)
        => variants.AttributeVariantGroups?.SingleOrDefault(g => g.Code == key) is { States: { } states }
            ? canonical.Intersect(states, StringComparer.Ordinal)
            : Array.Empty<string>();

    internal bool Accepts(ItemStack stack, ResolvedArmor armor)
    {
        if (ArmorCompatibility.ValidateStateContainer(stack, armor, out var types).Allowed is false
            || types is null)
            return false;

        // Every attached attribute must hold one of its group's states.
        if (variants.AttributeVariantGroups is null
            || variants.AttributeVariantGroups.Any(g =>
                g.States is null || !g.States.Contains(types.GetString(g.Code))))
            return false;

        // Any matching skip rule rejects the stack, even when an allowed rule also matches.
        if (variants.SkipCombinations?.Any(rule => Matches(types, rule)) == true)
            return false;

        // A null or empty allowed list permits every combination that was not skipped.
        if (variants.AllowedCombinations is { Count: > 0 }
            && !variants.AllowedCombinations.Any(rule => Matches(types, rule)))
            return false;

        var state = Variants.FromStack(stack);
        if (!state.FindByVariant(rendering.shapeByType, out CompositeShape? shape)
            || shape is null
            || !ShapeExists(state.ReplacePlaceholders(shape.Clone())))
            return false;
        if (!state.FindByVariant(rendering.texturesByType, out Dictionary<string, CompositeTexture>? textures)
            || textures is not { Count: > 0 })
            return false;
        return textures.Values.All(texture =>
            TextureExists(state.ReplacePlaceholders(texture.Clone())));
    }

    /// <summary>
    /// A rule is a list of terms separated by "::", and every term must hold. For example,
    /// "color-red::trim-*" matches when color is "red" and trim has any value. Only the first
    /// hyphen splits a term, so "metal-iron-dark" compares key "metal" with "iron-dark".
    /// </summary>
    private static bool Matches(ITreeAttribute types, string rule)
        => rule.Split("::").All(term =>
        {
            if (term == "*") return true;
            int separator = term.IndexOf('-');
            // A hyphen-free term or leading sentinel is malformed, not a key
            // that can be satisfied by whichever attribute happens to sort
            // first in the item's attribute tree.
            if (separator < 1) return false;
            if (types.GetString(term[..separator]) is not { } actual) return false;
            return term[(separator + 1)..] == "*" || term[(separator + 1)..] == actual;
        });

    private bool ShapeExists(CompositeShape shape) =>
        Exists(shape.Base, "shapes/", ".json")
        && (shape.Overlays?.All(ShapeExists) ?? true)
        && (shape.Alternates?.All(ShapeExists) ?? true);

    private bool TextureExists(CompositeTexture texture) =>
        Exists(texture.Base, "textures/", ".png")
        && (texture.BlendedOverlays?.All(o => Exists(o.Base, "textures/", ".png")) ?? true)
        && (texture.Alternates?.All(TextureExists) ?? true)
        && (texture.Tiles?.All(TextureExists) ?? true);

    private bool Exists(AssetLocation? location, string prefix, string suffix)
    {
        // A brace left in the path means a placeholder was not filled in, so the asset counts as
        // missing.
        if (location is null || location.Path.Contains('{')) return false;
        var asset = location.Clone().WithPathPrefixOnce(prefix).WithPathAppendixOnce(suffix);
        // Missing assets are cached as false too, so failed lookups are not repeated.
        return assets.TryGetValue(asset, out var exists)
            ? exists
            : assets[asset] = api.Assets.TryGet(asset) is not null;
    }
}
