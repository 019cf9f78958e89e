/*
 * Tests of the catalogue rules that the speed command rests on: resolving item codes, with
 * meteoric steel only where the world offers it, and checking attribute states.
 */
using RalvaTix.ArmorCommands;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Xunit;
using static RalvaTix.ArmorCommands.ArmorCompatibilityIssue;

namespace RalvaTix.Tests;

public sealed class ArmorRulesTests
{
    private static readonly ResolvedArmor IronPlateHead = new(ArmorDefinitions.VikingPlate, "head", "iron");

    [Fact]
    public void KeyframeKeepsItsOwnBounds()
    {
        // The caller's box is changed after the keyframe is built, and the box read back through
        // Box is changed too; the expected (1, 1) holds only if the keyframe keeps its own copy
        // and Box hands out a copy, so neither write reaches it.
        var given = new Cuboidf(0, 0, 0, 1, 1, 1);
        var keyframe = new StationElementKeyframe(0.5f, given);
        given.X2 = 9;
        keyframe.Box.Y2 = 9;
        Assert.Equal((1f, 1f), (keyframe.Box.X2, keyframe.Box.Y2));
    }

    /// <summary>
    /// Only the first row passes. The others in turn change the metal to gold, move the helmet code
    /// into another domain, or pair the spangen style with a body piece.
    /// </summary>
    [Theory]
    [InlineData("faviking", "vikinghead-spangen-iron", None)]
    [InlineData("faviking", "vikinghead-spangen-gold", UnsupportedArmor)]
    [InlineData("fabrigandine", "vikinghead-spangen-iron", UnsupportedArmor)]
    [InlineData("faviking", "vikingbody-spangen-iron", InvalidStyleOrPiece)]
    public void ResolveReadsItemPathsBack(string domain, string path, ArmorCompatibilityIssue issue)
    {
        // A null api stands for a world without checks of mods or items. The second assert expects
        // the out armor to be null on every refusal and to carry the piece "head" on success.
        var result = ArmorResolver.Resolve(new AssetLocation(domain, path), out var armor, null);
        Assert.Equal(issue, result.Issue);
        Assert.Equal(issue == None ? "head" : null, armor?.Piece);
    }

    [Fact]
    public void MeteoricSteelResolvesOnlyWithTheAddOnTheModAndAnItem()
    {
        var code = new AssetLocation("faviking", "vikinghead-lamellar-meteoricsteel");
        // With the full world the meteoric steel helmet resolves with that base metal; with a null
        // api the same code is refused.
        var api = Host.BuildWorld().Api;
        Assert.True(ArmorResolver.Resolve(code, out var armor, api).Allowed);
        Assert.Equal("meteoricsteel", armor.BaseMetal);
        Assert.False(ArmorResolver.Resolve(code, out _, null).Allowed);
        // Each lambda takes away one condition: the meteoricsteel mod, the faviking mod, or the
        // items whose path ends in meteoricsteel.
        foreach (var without in new Action<CoreAPI>[] {
            a => a.ModLoader.EnabledModIds.Remove("meteoricsteel"),
            a => a.ModLoader.EnabledModIds.Remove("faviking"),
            a => a.World.Items.RemoveAll(i => i.Code.Path.EndsWith("meteoricsteel")) })
        {
            // A fresh world is built for each removal, so the removals don't pile up and each one
            // alone must give UnsupportedArmor.
            api = Host.BuildWorld().Api;
            without(api);
            Assert.Equal(UnsupportedArmor, ArmorResolver.Resolve(code, out _, api).Issue);
        }
    }

    /// <summary>
    /// Each failing row breaks one field of an iron plate helmet. Cover, trim, decoration and color
    /// are each checked against a list, and a color given with decoration "none" counts as a bad
    /// pairing.
    /// </summary>
    [Theory]
    [InlineData("iron", "brass", "communis-knot", "red", None)]
    [InlineData("steel", "brass", "none", "none", InvalidCover)]
    [InlineData("iron", "silver", "none", "none", InvalidTrim)]
    [InlineData("iron", "brass", "metallicus-wolf", "red", InvalidDecoration)]
    [InlineData("iron", "brass", "communis-knot", "purple", InvalidDecorationColor)]
    [InlineData("iron", "brass", "none", "red", InvalidDecorationColorPairing)]
    public void ValidateFinalLayeredNamesTheFirstFault(string cover, string trim, string decoration, string color, ArmorCompatibilityIssue issue)
        => Assert.Equal(issue, ArmorCompatibility.ValidateFinalLayered(IronPlateHead, new(cover, trim, decoration, color)).Issue);

    [Fact]
    public void ValidateStateContainerChecksTheStacksTypes()
    {
        var stack = new ItemStack(new Item());
        var brigandine = new ResolvedArmor(ArmorDefinitions.Brigandine, "legs", "iron");
        // A stack with no "types" attribute is malformed, and so are three-color types on a
        // layered piece. The brigandine line checks the opposite case, a layered state on a
        // three-color piece, which gives SchemaMismatch.
        Assert.Equal(MalformedArmorState, ArmorCompatibility.ValidateStateContainer(stack, IronPlateHead, out _).Issue);
        stack.Attributes["types"] = ArmorCompatibility.CreateThreeColorTypes("head", new("red", "red", "red"));
        Assert.Equal(MalformedArmorState, ArmorCompatibility.ValidateStateContainer(stack, IronPlateHead, out _).Issue);
        Assert.Equal(SchemaMismatch, ArmorCompatibility.ValidateFinalLayered(brigandine, new("iron", "brass", "none", "none")).Issue);
        stack.Attributes["types"] = ArmorCompatibility.CreateLayeredTypes("head", new("iron", "copper", "none", "blue"));
        // The out types are still handed back when a value fails, which lets the test read
        // "striphead", the kind "strip" joined to the piece "head".
        Assert.Equal(InvalidDecorationColorPairing, ArmorCompatibility.ValidateStateContainer(stack, IronPlateHead, out var types).Issue);
        Assert.Equal("copper", types.GetString("striphead"));
        stack.Attributes["types"] = ArmorCompatibility.CreateThreeColorTypes("legs", new("red", "blue", "none"));
        Assert.Equal(InvalidThreeColorValue, ArmorCompatibility.ValidateStateContainer(stack, brigandine, out _).Issue);
    }
}
