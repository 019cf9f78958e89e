/*
 * Tests of /fac speed through the chain the game uses: a typed line, the mod's command, the
 * generator and the item rules, on the example's world.
 */
using RalvaTix.ArmorCommands;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Xunit;

namespace RalvaTix.Tests;

public sealed class SpeedCommandTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every fact runs on its own world with the
    /// server systems started.
    /// </summary>
    private readonly World world = Started();

    private static World Started()
    {
        var world = Host.BuildWorld();
        Host.Start(world.Api, EnumAppSide.Server);
        return world;
    }

    /// <summary>
    /// Sends a typed chat line as the example player through the api's command registry and returns
    /// the command's result.
    /// </summary>
    private static TextCommandResult Run(World world, string line) => world.Api.ChatCommands.Execute(line, world.Player);

    /// <summary>
    /// The stand's stacks come in the order of Host.AttachmentPoints, with null for an empty slot.
    /// </summary>
    private static ItemStack[] Stacks(World world) => [.. Host.AttachmentPoints.Select(ap => world.Slots.GetSlotConfigFromAPName(ap).Itemstack)];

    /// <summary>
    /// The attribute key is the kind joined to the piece name, such as "cover" and "head" giving
    /// "coverhead". Pairing by Zip assumes that Pieces and AttachmentPoints list the pieces in the
    /// same order, and the cast needs every slot to be filled.
    /// </summary>
    private string[] Values(string kind) =>
        [.. Stacks(world).Zip(ArmorSpeedGenerator.Pieces, (s, piece) => ((ITreeAttribute)s.Attributes["types"]).GetString(kind + piece))];

    [Fact]
    public void FamilyFormFillsThreeSlotsWithOneMetalCoverTrimAndColor()
    {
        // The metal is typed as "Steel" while the codes are expected to end in "-steel". Color is
        // compared only on pieces whose decoration is not "none".
        Assert.Equal(EnumCommandStatus.Success, Run(world, "/fac speed Steel viking").Status);
        Assert.All(Stacks(world), s => Assert.Matches("^faviking:viking(head|body|legs)-[a-z]+-steel$", s.Collectible.Code.ToString()));
        Assert.Single(Values("cover").Distinct());
        Assert.Single(Values("strip").Distinct());
        Assert.Single(Values("decoration").Zip(Values("color")).Where(p => p.First != "none").Select(p => p.Second).Distinct());
    }

    [Fact]
    public void RandomFormSharesThreeColorsAcrossAThreeColorSet()
    {
        Assert.Equal(EnumCommandStatus.Success, Run(world, "/fac speed bronze").Status);
        // With no family named, the test expects the riveted style on all three pieces.
        Assert.All(Stacks(world), s => Assert.EndsWith("-riveted-bronze", s.Collectible.Code.Path));
        foreach (string kind in new[] { "color1", "color2", "color3" }) Assert.Single(Values(kind).Distinct());
    }

    [Fact]
    public void ExplicitFormGivesTheNamedHelmetAndDecoration()
    {
        // The short form "c-knot" is expected to be stored on the helmet, the first stack, as
        // "communis-knot".
        Assert.Equal(EnumCommandStatus.Success, Run(world, "/fac speed iron viking lamellar c-knot").Status);
        Assert.Equal("vikinghead-lamellar-iron", Stacks(world)[0].Collectible.Code.Path);
        Assert.Equal("communis-knot", Values("decoration")[0]);
        Assert.All(Stacks(world), s => Assert.EndsWith("-iron", s.Collectible.Code.Path));
    }

    [Fact]
    public void StrictClearsAndNamesPiecesWithoutTheHelmetsStyle()
    {
        // The first run fills all three slots. The strict run must then empty body and legs rather
        // than leave them from the first run, and must say so in its message.
        Run(world, "/fac speed iron viking");
        var result = Run(world, "/fac speed iron viking spangen none strict");
        Assert.Equal(EnumCommandStatus.Success, result.Status);
        Assert.Contains("no matching body/legs", result.StatusMessage);
        Assert.Equal(["vikinghead-spangen-iron", null, null], Stacks(world).Select(s => s?.Collectible.Code.Path));
    }

    [Fact]
    public void RefusalsAnswerAnErrorAndLeaveTheStandAsItWas()
    {
        // Each row supplies one reason to refuse: survival mode, no privileges, no selected
        // entity, a claim by another owner at the stand's block, faviking disabled, an unknown
        // family, or a decoration not offered for the lamellar helmet.
        foreach (var (line, setup) in new (string, Action<World>)[] {
            ("/fac speed iron", w => w.Player.WorldData.CurrentGameMode = EnumGameMode.Survival),
            ("/fac speed iron", w => w.Player.Privileges.Clear()),
            ("/fac speed iron", w => w.Player.CurrentEntitySelection = null),
            ("/fac speed iron", w => w.Api.World.Claims.OwnerByPos[w.Stand.Pos.AsBlockPos] = "someone else"),
            ("/fac speed iron viking lamellar none", w => w.Api.ModLoader.EnabledModIds.Remove("faviking")),
            ("/fac speed iron dwarven", _ => { }),
            ("/fac speed iron viking lamellar m-wolf", _ => { }) })
        {
            // A fresh world filled by a valid run gives stacks whose survival can be checked.
            // ItemStack does not override Equals, so the same stack objects must remain in place.
            var refused = Started();
            Run(refused, "/fac speed iron viking");
            var before = Stacks(refused);
            setup(refused);
            Assert.Equal(EnumCommandStatus.Error, Run(refused, line).Status);
            Assert.Equal(before, Stacks(refused));
        }
    }

    [Fact]
    public void TryReplacePutsTheOldStacksBackWhenTheRefreshThrows()
    {
        ItemSlot[] slots = [new DummySlot(new(new Item())), new ItemSlot(), new ItemSlot()];
        var previous = slots.Select(s => s.Itemstack).ToArray();
        int refreshes = 0;
        // The first refresh throws and the second does not. The count of 2 means one refresh after
        // the swap and a second after the old stacks are put back; the thrown message becomes the
        // failure text.
        Assert.False(ArmorSpeedCommand.TryReplace(slots, [new(new Item()), null, new(new Item())],
            () => { if (refreshes++ == 0) throw new InvalidOperationException("boom"); }, out string failure));
        Assert.Equal(previous, slots.Select(s => s.Itemstack));
        Assert.Equal(("boom", 2), (failure, refreshes));
    }

    [Fact]
    public void ItemRulesRefuseASkippedCombinationAndAMissingTexture()
    {
        var code = new AssetLocation("faviking", "vikinghead-lamellar-steel");
        ArmorResolver.Resolve(code, out var armor, world.Api);
        var item = world.Api.World.GetItem(code);
        var rules = new ArmorSpeedItemRules(item, world.Api);
        bool Accepts(string trim, string decoration, string color) =>
            rules.Accepts(new ItemStack(item) { Attributes = { ["types"] = ArmorCompatibility.CreateLayeredTypes("head", new("steel", trim, decoration, color)) } }, armor);
        // Starting from brass trim with a red regalis dragon, changing only the color to green, or
        // only the trim to silver, is expected to be refused.
        Assert.True(Accepts("brass", "regalis-dragon", "red"));
        Assert.False(Accepts("brass", "regalis-dragon", "green"));
        Assert.False(Accepts("silver", "regalis-dragon", "red"));
    }
}
