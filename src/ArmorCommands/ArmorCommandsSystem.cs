/*
 * Starts the armor commands on the server: creates the "fac" root chat command and registers the
 * speed subcommand under it.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace RalvaTix.ArmorCommands;

public sealed class ArmorCommandsSystem : ModSystem
{
    public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Server;

    public override void StartServerSide(ICoreServerAPI api) => new ArmorSpeedCommand(api).Register(api.ChatCommands.Create("fac"));
}
