/*
 * Stand-in for the game's items, stacks, slots, inventories and players (Vintagestory.API.Common):
 * asset locations that compare by domain and path, collectibles with their behaviors, and the
 * shape and texture references that an item's rendering reads.
 */
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.API.Common;

public sealed class AssetLocation(string domain, string path) : IEquatable<AssetLocation>
{
    public string Domain { get; } = domain;
    public string Path { get; private set; } = path;
    public AssetLocation Clone() => new(Domain, Path);
    public AssetLocation WithPathPrefixOnce(string prefix)
    {
        if (!Path.StartsWith(prefix, StringComparison.Ordinal)) Path = prefix + Path;
        return this;
    }
    public AssetLocation WithPathAppendixOnce(string appendix)
    {
        if (!Path.EndsWith(appendix, StringComparison.Ordinal)) Path += appendix;
        return this;
    }
    public bool Equals(AssetLocation other) => other is not null && Domain == other.Domain && Path == other.Path;
    public override bool Equals(object obj) => Equals(obj as AssetLocation);
    public override int GetHashCode() => HashCode.Combine(Domain, Path);
    public override string ToString() => $"{Domain}:{Path}";
}

/// <summary>
/// In this stub the behavior is an empty marker type. The game's CollectibleBehavior is built with
/// the collectible that owns it and has hooks such as Initialize and OnLoaded; none of these exist
/// here, so a behavior added to CollectibleBehaviors is only stored and found by type.
/// </summary>
public abstract class CollectibleBehavior;

public class CollectibleObject
{
    public AssetLocation Code { get; set; }
    public JsonObject Attributes { get; set; }
    public List<CollectibleBehavior> CollectibleBehaviors { get; } = [];
    public T GetCollectibleBehavior<T>(bool withInheritance) where T : CollectibleBehavior =>
        CollectibleBehaviors.OfType<T>().FirstOrDefault(b => withInheritance || b.GetType() == typeof(T));
    public T GetCollectibleInterface<T>() where T : class => this as T ?? CollectibleBehaviors.OfType<T>().FirstOrDefault();
}

public class Item : CollectibleObject;

public class ItemStack(CollectibleObject collectible, int stackSize = 1)
{
    public CollectibleObject Collectible { get; } = collectible;
    public int StackSize { get; set; } = stackSize;
    public ITreeAttribute Attributes { get; set; } = new TreeAttribute();
}

public class ItemSlot
{
    public ItemStack Itemstack { get; set; }
    public virtual bool CanHold(ItemSlot sourceSlot) => sourceSlot?.Itemstack is not null;
}

public class DummySlot : ItemSlot
{
    public DummySlot(ItemStack stack) => Itemstack = stack;
}

public interface IInventory
{
    int Count { get; }
    ItemSlot this[int slotId] { get; }
}

public sealed class InventoryGeneric(int count) : IInventory
{
    private readonly ItemSlot[] slots = [.. Enumerable.Range(0, count).Select(_ => new ItemSlot())];
    public int Count => slots.Length;
    public ItemSlot this[int slotId] => slots[slotId];
}

public enum EnumGameMode { Survival, Creative }

public sealed class PlayerWorldData
{
    public EnumGameMode CurrentGameMode { get; set; }
}

public sealed class EntitySelection(Entity entity)
{
    public Entity Entity => entity;
}

public sealed class PlayerInventoryManager
{
    /// <summary>The player's own inventories by class name, such as "character".</summary>
    public Dictionary<string, IInventory> Inventories { get; } = [];
    public IInventory GetOwnInventory(string className) => Inventories.GetValueOrDefault(className);
}

public interface IPlayer
{
    string PlayerUID { get; }
    PlayerWorldData WorldData { get; }
    EntitySelection CurrentEntitySelection { get; }
    PlayerInventoryManager InventoryManager { get; }
}

public class EntityPlayer(IPlayer player) : Entity
{
    public IPlayer Player => player;
}

public class CompositeShape
{
    public AssetLocation Base { get; set; }
    public CompositeShape[] Overlays { get; set; }
    public CompositeShape[] Alternates { get; set; }
    public CompositeShape Clone() => new()
    {
        Base = Base?.Clone(),
        Overlays = Overlays?.Select(o => o.Clone()).ToArray(),
        Alternates = Alternates?.Select(a => a.Clone()).ToArray(),
    };
}

public class BlendedOverlayTexture
{
    public AssetLocation Base { get; set; }
}

public class CompositeTexture
{
    public AssetLocation Base { get; set; }
    public BlendedOverlayTexture[] BlendedOverlays { get; set; }
    public CompositeTexture[] Alternates { get; set; }
    public CompositeTexture[] Tiles { get; set; }
    public CompositeTexture Clone() => new()
    {
        Base = Base?.Clone(),
        BlendedOverlays = BlendedOverlays?.Select(o => new BlendedOverlayTexture { Base = o.Base?.Clone() }).ToArray(),
        Alternates = Alternates?.Select(a => a.Clone()).ToArray(),
        Tiles = Tiles?.Select(t => t.Clone()).ToArray(),
    };
}
