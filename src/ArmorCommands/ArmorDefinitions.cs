/*
 * The armor catalogue. Each definition names its mod domain, attribute schema, pieces with their
 * slot prefixes, styles with the pieces each offers, base metals with their covers and trims,
 * decorations and colours. VikingPlate and VikingChain are the two layered Viking armors that may
 * gain meteoric steel; All holds every definition by identifier.
 */
using System.Collections.Generic;
using System.Linq;

namespace RalvaTix.ArmorCommands;

internal sealed record ArmorPieceDefinition(string Piece, string SlotPrefix);

internal sealed record ArmorDefinition(
    string Identifier,
    string Domain,
    ArmorAttributeSchema Schema,
    IReadOnlyDictionary<string, ArmorPieceDefinition> Pieces,
    IReadOnlyDictionary<string, string[]> PiecesByStyle,
    IReadOnlySet<string> BaseMetals,
    IReadOnlyDictionary<string, string[]> CoversByBaseMetal,
    IReadOnlyDictionary<string, string[]> TrimsByBaseMetal,
    string[] Decorations,
    string[] Colors)
{
    internal IEnumerable<string> Styles => PiecesByStyle.Keys;
}

internal static class ArmorDefinitions
{
    private static readonly string[] LayeredDecorations = ["none", "communis-knot", "metallicus-raven", "regalis-dragon"];
    private static readonly string[] LayeredColors = ["none", "red", "blue", "green"];
    private static readonly Dictionary<string, string[]> VikingCovers = new() { ["iron"] = ["iron", "leather"], ["steel"] = ["steel", "blackened"] };
    private static readonly Dictionary<string, string[]> VikingTrims = new() { ["iron"] = ["brass", "copper"], ["steel"] = ["brass", "silver"] };

    // Spangen offers only a helmet, so strict mode with it leaves body and legs empty.
    internal static readonly ArmorDefinition VikingPlate = Define("vikingplate", "faviking", "viking", ArmorAttributeSchema.Layered,
        new() { ["spangen"] = ["head"], ["lamellar"] = ["head", "body", "legs"] },
        ["iron", "steel"], VikingCovers, VikingTrims, LayeredDecorations, LayeredColors);

    internal static readonly ArmorDefinition VikingChain = Define("vikingchain", "faviking", "viking", ArmorAttributeSchema.Layered,
        new() { ["ringmail"] = ["head", "body", "legs"] },
        ["iron", "steel"], VikingCovers, VikingTrims, LayeredDecorations, LayeredColors);

    internal static readonly ArmorDefinition Brigandine = Define("brigandine", "fabrigandine", "brigandine", ArmorAttributeSchema.ThreeColor,
        new() { ["riveted"] = ["head", "body", "legs"] },
        ["iron", "bronze"], new(), new(), ["none"], ["red", "blue", "green", "yellow"]);

    internal static readonly IReadOnlyDictionary<string, ArmorDefinition> All =
        new[] { VikingPlate, VikingChain, Brigandine }.ToDictionary(d => d.Identifier);

    /// <summary>Every definition has a head, body and legs piece, prefixed with its family.</summary>
    private static ArmorDefinition Define(string identifier, string domain, string family, ArmorAttributeSchema schema,
        Dictionary<string, string[]> piecesByStyle, string[] metals, Dictionary<string, string[]> covers,
        Dictionary<string, string[]> trims, string[] decorations, string[] colors)
        => new(identifier, domain, schema,
            ArmorSpeedGenerator.Pieces.ToDictionary(piece => piece, piece => new ArmorPieceDefinition(piece, family + piece)),
            piecesByStyle, metals.ToHashSet(), covers, trims, decorations, colors);
}
