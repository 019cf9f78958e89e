/*
 * Stand-in for the game's host API (Vintagestory.API.Common, .Server and .Client): one CoreAPI
 * object that the host builds and hands to every ModSystem, with the enabled mods, the registered
 * items, the land claims, the assets by location, a logger and the chat commands.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
    /// <summary>
    /// This stub lacks the game's Universal side, which loads on both server and client.
    /// </summary>
    public enum EnumAppSide { Server, Client }

    public enum EnumBlockAccessFlags { None, BuildOrBreak, Use }

    public abstract class ModSystem
    {
        public virtual bool ShouldLoad(EnumAppSide forSide) => true;
        public virtual void StartServerSide(ICoreServerAPI api) { }
        public virtual void StartClientSide(ICoreClientAPI api) { }
        public virtual void Dispose() { }
    }

    public interface ICoreAPI
    {
        ModLoader ModLoader { get; }
        WorldAccessor World { get; }
        AssetManager Assets { get; }
        Logger Logger { get; }
    }

    public sealed class CoreAPI : ICoreServerAPI, ICoreClientAPI
    {
        public ModLoader ModLoader { get; } = new();
        public WorldAccessor World { get; } = new();
        public AssetManager Assets { get; } = new();
        public Logger Logger { get; } = new();
        public ChatCommandApi ChatCommands { get; } = new();
    }

    public sealed class ModLoader
    {
        public HashSet<string> EnabledModIds { get; } = [];
        public bool IsModEnabled(string modID) => EnabledModIds.Contains(modID);
    }

    public sealed class WorldAccessor
    {
        public List<Item> Items { get; } = [];
        public ClaimsManager Claims { get; } = new();
        public Item GetItem(AssetLocation itemCode) => Items.Find(item => item.Code.Equals(itemCode));
    }

    public sealed class ClaimsManager
    {
        /// <summary>The owner's PlayerUID for each claimed block position.</summary>
        public Dictionary<BlockPos, string> OwnerByPos { get; } = [];
        /// <summary>
        /// The access flag is ignored here, and only the position's owner UID decides. The game's
        /// claims can also grant access by flag to other players and groups.
        /// </summary>
        public bool TryAccess(IPlayer player, BlockPos pos, EnumBlockAccessFlags accessFlag) =>
            !OwnerByPos.TryGetValue(pos, out var owner) || owner == player.PlayerUID;
    }

    public sealed record Asset(AssetLocation Location, byte[] Data);

    public sealed class AssetManager
    {
        public Dictionary<AssetLocation, byte[]> Files { get; } = [];
        public Asset TryGet(AssetLocation location) => Files.TryGetValue(location, out var data) ? new(location, data) : null;
    }

    public sealed class Logger
    {
        public void Warning(string format, params object[] args) => Console.Error.WriteLine("[Warning] " + string.Format(format, args));
    }
}

namespace Vintagestory.API.Server
{
    public interface ICoreServerAPI : ICoreAPI
    {
        ChatCommandApi ChatCommands { get; }
    }

    public static class Privilege
    {
        public const string gamemode = "gamemode";
    }

    public interface IServerPlayer : IPlayer
    {
        string LanguageCode { get; }
        bool HasPrivilege(string privilegeCode);
    }

    public sealed class ServerPlayer(string playerUID) : IServerPlayer
    {
        public string PlayerUID => playerUID;
        public string LanguageCode { get; set; } = "en";
        public HashSet<string> Privileges { get; } = [];
        public PlayerWorldData WorldData { get; } = new();
        public EntitySelection CurrentEntitySelection { get; set; }
        public PlayerInventoryManager InventoryManager { get; } = new();
        public bool HasPrivilege(string privilegeCode) => Privileges.Contains(privilegeCode);
    }
}

namespace Vintagestory.API.Client
{
    public interface ICoreClientAPI : ICoreAPI;
}
