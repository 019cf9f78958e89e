/*
 * Builds item stacks for a head, body and legs piece that share one metal, one cover and trim pair
 * and one decoration colour. Generate either hands off to a random search over every enabled armor
 * family or checks an explicit mod, helmet style and decoration. Both paths fill one candidate
 * pool per entry of Pieces through Load, and Compose then tries shuffled colour and material
 * combinations until every non-empty pool yields a stack its rules accept. The single Random
 * drives every shuffle, so repeated calls give different sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace RalvaTix.ArmorCommands;

internal sealed class ArmorSpeedGenerator(ICoreAPI api, Random random)
{
    internal static readonly string[] Pieces = ["head", "body", "legs"];
    /// <summary>
    /// Expands a one-letter prefix before a dash, so "m-abc" becomes "metallicus-abc". A value with
    /// another first letter, with no dash in the second position, or of length two or less comes
    /// back normalized but otherwise unchanged.
    /// </summary>
    internal static string ExpandDecoration(string value)
    {
        string normalized = ArmorCompatibility.Normalize(value);
        return normalized.Length > 2 && normalized[1] == '-'
            ? normalized[0] switch { 'c' => $"communis-{normalized[2..]}", 'm' => $"metallicus-{normalized[2..]}", 'r' => $"regalis-{normalized[2..]}", _ => normalized }
            : normalized;
    }

    internal ItemStack[] Generate(string material, string mod, string helmet, string ornament, bool strict)
    {
        string metal = ArmorCompatibility.NormalizeMetal(material);
        // With no helmet, no decoration and strict off, the mod argument is treated as a family
        // name for the random path. Otherwise mod, helmet and decoration are all required, so
        // strict with a missing helmet throws.
        if (string.IsNullOrWhiteSpace(helmet) && string.IsNullOrWhiteSpace(ornament) && !strict) return GenerateRandom(metal, ArmorCompatibility.Normalize(mod));
        if (string.IsNullOrWhiteSpace(mod) || string.IsNullOrWhiteSpace(helmet) || string.IsNullOrWhiteSpace(ornament))
            throw new InvalidOperationException("Use /fac speed <material> [family], or /fac speed <material> <mod> <helmet> <decoration> [strict].");
        string domain = ArmorCompatibility.Normalize(mod);
        // Adds the "fa" prefix when it is missing, so "x" and "fax" both select the domain "fax".
        if (!domain.StartsWith("fa", StringComparison.Ordinal)) domain = "fa" + domain;
        string style = ArmorCompatibility.Normalize(helmet), decoration = ExpandDecoration(ornament);
        var definitions = ArmorDefinitions.All.Values.Where(d => d.Domain == domain).Select(d => OptionalArmorSupport.ForWorld(api, d)).ToArray();
        if (definitions.Length == 0 || !api.ModLoader.IsModEnabled(domain)) throw new InvalidOperationException($"Unknown or disabled armor mod '{mod}'.");
        var headRecords = definitions.Where(d => d.PiecesByStyle.TryGetValue(style, out var pieces) && pieces.Contains("head")).ToArray();
        // A helmet style must map to a head piece in exactly one definition of the mod; zero or
        // several matches are rejected.
        if (headRecords.Length != 1) throw new InvalidOperationException($"Helmet '{style}' must identify exactly one armor family in '{mod}'.");
        var headDefinition = headRecords[0];
        if (!headDefinition.BaseMetals.Contains(metal)) throw new InvalidOperationException($"Material '{metal}' is unsupported for '{style}'.");
        Candidate head = Load(headDefinition, "head", style, metal) ?? throw new InvalidOperationException($"Helmet '{style}' in '{metal}' is unavailable.");
        if (!head.Armor.Decorations.Contains(decoration)) throw new InvalidOperationException($"Decoration '{decoration}' is unsupported for '{style}'.");
        // Pools are indexed like Pieces, and the head pool holds only the chosen helmet because
        // Compose always takes pools[0][0] as the head.
        var pools = new[] { new List<Candidate> { head }, [], [] };
        // Strips the "head" suffix from the slot prefix: a prefix of "abchead" gives "abc", so
        // body and legs must have the prefixes "abcbody" and "abclegs".
        string family = head.Armor.SlotPrefix[..^"head".Length];
        for (int i = 1; i < Pieces.Length; i++)
        {
            string piece = Pieces[i];
            foreach (var definition in definitions.Where(d => d.Schema == headDefinition.Schema && d.BaseMetals.Contains(metal) && d.Pieces[piece].SlotPrefix == family + piece))
                foreach (string variant in definition.Styles.Where(s => (!strict || s == style) && definition.PiecesByStyle[s].Contains(piece)))
                    if (Load(definition, piece, variant, metal) is { } candidate) pools[i].Add(candidate);
            // In strict mode an empty pool is allowed here. Compose skips empty pools, so that
            // slot of the returned set stays null instead of failing.
            if (!strict && pools[i].Count == 0) throw new InvalidOperationException($"No available {family}{piece} in '{metal}' for '{mod}'.");
        }
        return Compose(pools, decoration) ?? throw new InvalidOperationException($"No fully supported set with decoration '{decoration}' and shared covers, trims and decoration color. Check loaded variant rules and rendering assets.");
    }

    private ItemStack[] GenerateRandom(string metal, string family)
    {
        var definitions = ArmorDefinitions.All.Values.Where(d => api.ModLoader.IsModEnabled(d.Domain)).Select(d => OptionalArmorSupport.ForWorld(api, d)).ToArray();
        // Families come from every enabled definition, whatever the metal, so a valid family can
        // still produce empty pools for an unsupported metal.
        var families = definitions.SelectMany(d => d.Pieces.Values).Select(p => p.SlotPrefix[..^p.Piece.Length]).Distinct().ToArray();
        if (family.Length > 0 && !families.Contains(family)) throw new InvalidOperationException($"Unknown or unavailable armor family '{family}'. Available: {string.Join(", ", families)}.");
        // Builds one pool per piece. Load returns null for items that are not registered, and
        // OfType drops those nulls.
        var pools = Pieces.Select(piece => definitions.Where(d => d.BaseMetals.Contains(metal) && (family.Length == 0 || d.Pieces[piece].SlotPrefix == family + piece)).SelectMany(d => d.Styles.Where(style => d.PiecesByStyle[style].Contains(piece)).Select(style => Load(d, piece, style, metal))).OfType<Candidate>().ToList()).ToArray();
        // Heads are tried in random order. For each head, the other pools are narrowed to the same
        // attribute schema, and the first head that composes a set wins.
        foreach (var head in Shuffled(pools[0]))
        {
            List<Candidate>[] compatible = [.. pools.Select(pool => pool.Where(c => c.Armor.Definition.Schema == head.Armor.Definition.Schema).ToList())];
            // Pins the chosen head at index 0, because Compose reads the head from pools[0][0].
            compatible[0] = [head];
            if (compatible.Any(pool => pool.Count == 0)) continue;
            if (Compose(compatible, null) is { } set) return set;
        }
        throw new InvalidOperationException($"No complete supported '{metal}' {family} set with shared finishes/colors is available.");
    }

    private ItemStack[]? Compose(List<Candidate>[] pools, string? decoration)
    {
        var head = pools[0][0];
        var headDefinition = head.Armor.Definition;
        string metal = head.Armor.BaseMetal;
        if (headDefinition.Schema == ArmorAttributeSchema.ThreeColor)
        {
            // For the three-colour schema, each colour slot takes its options from the head's
            // rules. Every triple is then tried, up to the product of the three set sizes.
            var colorSets = Enumerable.Range(1, 3).Select(i => Shuffled(head.Rules.Values($"color{i}head", headDefinition.Colors))).ToArray();
            foreach (string first in colorSets[0]) foreach (string second in colorSets[1]) foreach (string third in colorSets[2])
                {
                    ItemStack[] set = [.. pools.Select(pool => Shuffled(pool).Select(candidate =>
                    {
                        var stack = Create(candidate, ArmorCompatibility.CreateThreeColorTypes(candidate.Armor.Piece, new ThreeColorArmorState(first, second, third)));
                        return candidate.Rules.Accepts(stack, candidate.Armor) ? stack : null;
                    }).FirstOrDefault(s => s is not null)!)];
                    // FirstOrDefault yields null when no candidate in a pool accepts the triple,
                    // so the triple only counts when every non-empty pool produced a stack.
                    if (Enumerable.Range(0, Pieces.Length).All(i => pools[i].Count == 0 || set[i] is not null)) return set;
                }
            return null;
        }
        // Without a decoration, or with "none", any catalogue colour except "none" may be shared.
        // Otherwise only the colours valid for that decoration and allowed by the head's rules are
        // used.
        string[] colors = Shuffled(decoration is null or "none" ? headDefinition.Colors.Where(c => c != "none") : head.Rules.Values("colorhead", ArmorCompatibility.GetValidDecorationColors(head.Armor, decoration)));
        (string cover, string trim)[] materials = [.. head.Rules.Values("coverhead", headDefinition.CoversByBaseMetal[metal]).SelectMany(cover => head.Rules.Values("striphead", headDefinition.TrimsByBaseMetal[metal]), (cover, trim) => (cover, trim))];
        random.Shuffle(materials);
        foreach (string sharedColor in colors)
            foreach (var material in materials)
            {
                ItemStack?[] local = new ItemStack?[Pieces.Length];
                bool ok = true;
                for (int i = 0; i < Pieces.Length && ok; i++)
                {
                    if (pools[i].Count == 0) continue;
                    // Only the head is given the explicit decoration. Body and legs pick their own
                    // decoration but must still use the shared colour, cover and trim.
                    foreach (var candidate in Shuffled(pools[i])) if ((local[i] = Layered(candidate, material.cover, material.trim, sharedColor, i == 0 ? decoration : null)) is not null) break;
                    ok = local[i] is not null;
                }
                // Entries left by skipped empty pools are null in the returned array.
                if (ok) return local;
            }
        return null;
    }

    private Candidate? Load(ArmorDefinition definition, string piece, string style, string metal)
    {
        AssetLocation code = new(definition.Domain, ArmorResolver.CreateItemPath(definition.Pieces[piece], style, metal));
        // Returns null when the code is not registered or the registry hands back an item with a
        // different code, so only exact matches become candidates.
        if (api.World.GetItem(code)?.Code is not { } actual || !actual.Equals(code)) return null;
        // A registered item that the resolver refuses stops the whole command instead of being
        // skipped.
        if (!ArmorResolver.Resolve(code, out var info, api).Allowed || info is null) throw new InvalidOperationException($"Item '{code}' is not uniquely recognized by Core.");
        return new(api.World.GetItem(code)!, info, new ArmorSpeedItemRules(api.World.GetItem(code)!, api));
    }

    private ItemStack? Layered(Candidate candidate, string cover, string trim, string sharedColor, string? explicitDecoration)
    {
        var armor = candidate.Armor;
        // The candidate must accept the shared cover and trim under its own rules; otherwise the
        // caller tries the next candidate in the pool.
        if (!candidate.Rules.Values($"cover{armor.Piece}", armor.Definition.CoversByBaseMetal[armor.BaseMetal]).Contains(cover)
            || !candidate.Rules.Values($"strip{armor.Piece}", armor.Definition.TrimsByBaseMetal[armor.BaseMetal]).Contains(trim)) return null;
        foreach (string catalogueDecoration in Shuffled(explicitDecoration is null ? candidate.Rules.Values($"decoration{armor.Piece}", armor.Decorations) : [explicitDecoration]))
        {
            // A "none" decoration forces the colour "none", so the shared colour only applies to
            // real decorations.
            string color = catalogueDecoration == "none" ? "none" : sharedColor;
            if (!candidate.Rules.Values($"color{armor.Piece}", ArmorCompatibility.GetValidDecorationColors(armor, catalogueDecoration)).Contains(color)) continue;
            var state = new LayeredArmorState(cover, trim, catalogueDecoration, color);
            // Each decoration is checked twice: once against the layered validation and once
            // against the candidate's item rules after the stack is built.
            if (!ArmorCompatibility.ValidateFinalLayered(armor, state).Allowed) continue;
            if (Create(candidate, ArmorCompatibility.CreateLayeredTypes(armor.Piece, state)) is { } stack && candidate.Rules.Accepts(stack, armor)) return stack;
        }
        return null;
    }

    /// <summary>
    /// Creates a single item with the chosen variant stored under the "types" attribute.
    /// </summary>
    private static ItemStack Create(Candidate candidate, TreeAttribute types) => new(candidate.Item, 1) { Attributes = { ["types"] = types } };
    /// <summary>
    /// Copies the values into a new array before shuffling it in place, so the source pool keeps
    /// its order.
    /// </summary>
    private T[] Shuffled<T>(IEnumerable<T> values) { var array = values.ToArray(); random.Shuffle(array); return array; }

    private sealed record Candidate(Item Item, ResolvedArmor Armor, ArmorSpeedItemRules Rules);
}
