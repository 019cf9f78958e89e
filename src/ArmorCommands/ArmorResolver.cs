/*
 * Turns catalogue entries into item paths and back. CreateItemPath writes slot prefix, style and
 * base metal, such as "vikinghead-spangen-iron"; Resolve reads such a path against every
 * definition of the code's domain, extended with meteoric steel where the world offers it.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace RalvaTix.ArmorCommands;

internal sealed record ResolvedArmor(ArmorDefinition Definition, string Piece, string BaseMetal)
{
    internal string SlotPrefix => Definition.Pieces[Piece].SlotPrefix;
    internal string[] Decorations => Definition.Decorations;
}

internal static class ArmorResolver
{
    internal static string CreateItemPath(ArmorPieceDefinition piece, string style, string metal) => $"{piece.SlotPrefix}-{style}-{metal}";

    internal static ArmorCompatibilityResult Resolve(AssetLocation code, out ResolvedArmor armor, ICoreAPI api)
    {
        armor = null;
        var issue = ArmorCompatibilityIssue.UnsupportedArmor;
        var matches = new List<ResolvedArmor>();
        foreach (var definition in ArmorDefinitions.All.Values.Where(d => d.Domain == code.Domain).Select(d => OptionalArmorSupport.ForWorld(api, d)))
            foreach (var piece in definition.Pieces.Values)
                foreach (string metal in definition.BaseMetals)
                {
                    string prefix = piece.SlotPrefix + "-", suffix = "-" + metal;
                    if (code.Path.Length < prefix.Length + suffix.Length || !code.Path.StartsWith(prefix) || !code.Path.EndsWith(suffix)) continue;
                    // A known prefix and metal around a style that doesn't offer this piece is
                    // reported as such unless another definition matches.
                    if (definition.PiecesByStyle.TryGetValue(code.Path[prefix.Length..^suffix.Length], out var pieces) && pieces.Contains(piece.Piece))
                        matches.Add(new(definition, piece.Piece, metal));
                    else issue = ArmorCompatibilityIssue.InvalidStyleOrPiece;
                }
        if (matches.Count != 1) return new(matches.Count == 0 ? issue : ArmorCompatibilityIssue.AmbiguousArmor);
        armor = matches[0];
        return new(ArmorCompatibilityIssue.None);
    }
}
