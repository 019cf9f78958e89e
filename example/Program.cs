/*
 * The host's part, as the game plays it: loads the mod's ModSystems from its assembly, builds a
 * small world with the armor mods' items, their variant rules and assets, and an armor stand that
 * the player looks at, then runs each typed command line it is given and prints the answer and
 * the stand's slots. On the client it runs frames with the jousting helmet off, on and off again,
 * printing the pose transforms, and then disposes the mod systems.
 */
using AttributeRenderingLibrary;
using Newtonsoft.Json.Linq;
using RalvaTix;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.ServerMods;

var world = Host.BuildWorld();
Host.Start(world.Api, EnumAppSide.Server);
foreach (string line in args)
{
    var result = world.Api.ChatCommands.Execute(line, world.Player);
    Console.WriteLine($"{line}\n  {result.Status}: {result.StatusMessage}");
    foreach (string ap in Host.AttachmentPoints)
        Console.WriteLine($"  {ap}: {(world.Slots.GetSlotConfigFromAPName(ap).Itemstack is { } stack ? $"{stack.Collectible.Code.Path} [{stack.Attributes["types"]}]" : "(empty)")}");
}

var client = Host.Start(world.Api, EnumAppSide.Client);
var rig = Host.BuildRig(world.Player);
foreach (var (label, helmet) in new[] { ("helmet off", (ItemStack)null), ("helmet on", new ItemStack(rig.Helmet)), ("helmet off again", null) })
{
    rig.Character[12].Itemstack = helmet;
    rig.Manager.OnClientFrame(0.016f);
    Console.WriteLine(label);
    foreach (var pose in rig.Poses)
        Console.WriteLine($"  {pose.ForElement.Name}: {string.Join(" ", pose.AnimModelMatrix.Select(v => v.ToString("0.##")))}");
}
client.ForEach(system => system.Dispose());

public sealed record World(CoreAPI Api, ServerPlayer Player, EntityArmorStand Stand, EntityBehaviorAttachable Slots);

/// <summary>The Torso pose holds Neck, which holds Head, which holds Face; all four are animated.</summary>
public sealed record Rig(AnimationManager Manager, InventoryGeneric Character, Item Helmet, ElementPose[] Poses);

public static class Host
{
    public static readonly string[] AttachmentPoints = ["HeadAP", "BodyAP", "LegsAP"];

    /// <summary>Creates, asks and starts every ModSystem of the mod's assembly for one side.</summary>
    public static List<ModSystem> Start(CoreAPI api, EnumAppSide side)
    {
        var systems = typeof(JoustingHelmetHeadLock).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(ModSystem)) && !t.IsAbstract)
            .Select(t => (ModSystem)Activator.CreateInstance(t)!)
            .Where(s => s.ShouldLoad(side)).ToList();
        foreach (var system in systems)
            if (side == EnumAppSide.Server) system.StartServerSide(api); else system.StartClientSide(api);
        return systems;
    }

    public static World BuildWorld()
    {
        var api = new CoreAPI();
        api.ModLoader.EnabledModIds.UnionWith(["faviking", "fabrigandine", "meteoricsteel"]);
        string[] all = ["head", "body", "legs"], decorations = ["none", "communis-knot", "metallicus-raven", "regalis-dragon"];
        var covers = new Dictionary<string, string[]> { ["iron"] = ["iron", "leather"], ["steel"] = ["steel", "blackened"], ["meteoricsteel"] = ["steel", "blackened"] };
        var trims = new Dictionary<string, string[]> { ["iron"] = ["brass", "copper"], ["steel"] = ["brass", "silver"], ["meteoricsteel"] = ["brass", "silver"] };
        // The meteoricsteel add-on brings only lamellar pieces, and one ringmail piece is missing.
        foreach (var (style, pieces) in new[] { ("spangen", new[] { "head" }), ("lamellar", all), ("ringmail", all) })
            foreach (string piece in pieces)
                foreach (string metal in style == "lamellar" ? ["iron", "steel", "meteoricsteel"] : new[] { "iron", "steel" })
                    if ($"{piece}-{style}-{metal}" != "legs-ringmail-steel")
                        Register(api, "faviking", $"viking{piece}-{style}-{metal}", piece,
                            [("cover", covers[metal]), ("strip", trims[metal]), ("decoration", decorations), ("color", ["none", "red", "blue", "green"])]);
        string[] colors = ["red", "blue", "green", "yellow"];
        foreach (string piece in all)
            foreach (string metal in new[] { "iron", "bronze" })
                Register(api, "fabrigandine", $"brigandine{piece}-riveted-{metal}", piece, [("color1", colors), ("color2", colors), ("color3", colors)]);

        var stand = new EntityArmorStand();
        var slots = new EntityBehaviorAttachable(stand, AttachmentPoints);
        stand.Behaviors.Add(slots);
        var player = new ServerPlayer("player1") { CurrentEntitySelection = new(stand) };
        player.WorldData.CurrentGameMode = EnumGameMode.Creative;
        player.Privileges.Add(Privilege.gamemode);
        return new(api, player, stand, slots);
    }

    /// <summary>
    /// Registers an item with one variant group per kind and a texture per kind whose path names
    /// the group's value; the green dragon is skipped and the silver trim has no texture.
    /// </summary>
    private static void Register(CoreAPI api, string domain, string path, string piece, (string Kind, string[] States)[] groups)
    {
        var item = new Item { Code = new(domain, path) };
        string shape = "armor/" + path[..path.LastIndexOf('-')];
        item.CollectibleBehaviors.Add(new CollectibleBehaviorGenerateCreativeStacks
        {
            AttributeVariantGroups = [.. groups.Select(g => new AttributeVariantGroup(g.Kind + piece, g.States))],
            SkipCombinations = [$"decoration{piece}-regalis-dragon::color{piece}-green"],
        });
        item.CollectibleBehaviors.Add(new CollectibleBehaviorShapeTexturesFromAttributes
        {
            shapeByType = { ["*"] = new() { Base = new(domain, shape) } },
            texturesByType = { ["*"] = groups.ToDictionary(g => g.Kind, g => new CompositeTexture { Base = new(domain, $"armor/{g.Kind}/{{{g.Kind}{piece}}}") }) },
        });
        api.World.Items.Add(item);
        api.Assets.Files[new(domain, $"shapes/{shape}.json")] = [];
        foreach (var (kind, states) in groups)
            foreach (string state in states.Where(s => s != "silver"))
                api.Assets.Files[new(domain, $"textures/armor/{kind}/{state}.png")] = [];
    }

    public static Rig BuildRig(ServerPlayer player)
    {
        var character = new InventoryGeneric(15);
        player.InventoryManager.Inventories["character"] = character;
        var helmet = new Item { Code = new("fajousting", "joustinghelmet"), Attributes = new(JObject.Parse("""{"faJousting":{"lockHead":true}}""")) };
        ElementPose[] poses = [.. new[] { "Torso", "Neck", "Head", "Face" }.Select((name, i) => new ElementPose
        {
            ForElement = new ShapeElement { Name = name, From = [0, 4 * i, 0], RotationX = 5 },
            degX = 30, translateY = 1,
        })];
        for (int i = 1; i < poses.Length; i++) poses[i - 1].ChildElementPoses.Add(poses[i]);
        var animator = new Animator();
        animator.RootPoses.Add(poses[0]);
        return new(new AnimationManager(new EntityPlayer(player)) { Animator = animator }, character, helmet, poses);
    }
}
