/*
 * Fills a vanilla armor stand's head, body and leg attachment slots with generated armor through
 * the speed subcommand. Handle validates the caller, game mode, targeted stand and claim access.
 * It then gets a head, body, legs equipment array from ArmorSpeedGenerator and checks each stack
 * against its slot. TryReplace swaps all three stacks at once and refreshes the stand, restoring
 * the previous stacks if the refresh throws.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace RalvaTix.ArmorCommands
{
    internal sealed class ArmorSpeedCommand
    {
        private readonly ICoreServerAPI _api;

        public ArmorSpeedCommand(ICoreServerAPI api) => _api = api;

        internal void Register(IChatCommand root)
        {
            // Only material is required, and all five values reach Handle by position as args[0]
            // to args[4].
            root.BeginSubCommand("speed")
                .WithDescription("Generate matching FA armor on the targeted vanilla armor stand.")
                .RequiresPrivilege(Privilege.gamemode)
                .WithArgs(new ICommandArgumentParser[] {
                    new WordArgParser("material", true),
                    new WordArgParser("family/mod", false),
                    new WordArgParser("helmet", false),
                    new WordArgParser("decoration", false),
                    new WordRangeArgParser("strict", false, "strict")
                })
                .HandleWith(Handle)
                .EndSubCommand();
        }

        internal TextCommandResult Handle(TextCommandCallingArgs args)
        {
            using var _ = FaText.ForPlayer(args.Caller.Player);
            if (args.Caller.Player is not IServerPlayer player)
                return TextCommandResult.Error("This command must be run by an in-game player.");
            if (player.WorldData.CurrentGameMode != EnumGameMode.Creative)
                return TextCommandResult.Error("/fac speed requires Creative mode and the gamemode privilege.");
            // An empty selection, a dead stand or any other entity is rejected here.
            if (player.CurrentEntitySelection?.Entity is not EntityArmorStand stand || !stand.Alive)
                return TextCommandResult.Error("Look at a vanilla armor stand's head, body or legs first.");
            // Use access at the stand's block position is checked before the stand is read or
            // written.
            if (!_api.World.Claims.TryAccess(player, stand.Pos.AsBlockPos, EnumBlockAccessFlags.Use))
                return TextCommandResult.Error("You do not have access to this armor stand.");
            try {
                var attachment = stand.GetBehavior<EntityBehaviorAttachable>();
                if (attachment is null) return TextCommandResult.Error("This stand has no wearable inventory.");
                var slots = new[] {
                    attachment.GetSlotConfigFromAPName("HeadAP"),
                    attachment.GetSlotConfigFromAPName("BodyAP"),
                    attachment.GetSlotConfigFromAPName("LegsAP")
                };
                // A null means the stand lacks that attachment point, and the distinct count
                // rejects two names that resolve to one slot, where one write would overwrite
                // another.
                if (slots.Any(s => s is null) || slots.Distinct().Count() != 3)
                    return TextCommandResult.Error("This stand does not expose three distinct armor attachment slots.");

                var generator = new ArmorSpeedGenerator(_api, Random.Shared);
                // The flag is true only when the fifth argument normalizes to strict, and only
                // then may entries come back null and clear their slots.
                var equipment = generator.Generate(
                    args[0] as string, args[1] as string,
                    args[2] as string, args[3] as string,
                    ArmorCompatibility.Normalize(args[4] as string) == "strict");

                // Every stack is checked before any slot is touched, so a rejected item leaves the
                // stand as it was.
                for (int i = 0; i < slots.Length; i++)
                    if (equipment[i] is not null && !slots[i].CanHold(new DummySlot(equipment[i])))
                        return TextCommandResult.Error($"The stand cannot accept '{equipment[i].Collectible.Code}' in its {ArmorSpeedGenerator.Pieces[i]} slot.");

                // Synchronize exactly the three explicit armor AP slots; never enumerate hand/tool/backpack/any other slots.
                if (!TryReplace(slots, equipment, () => {
                    // This runs inside TryReplace after all three slots are set, and any exception
                    // here triggers the rollback.
                    attachment.ToBytes(false);
                    stand.MarkShapeModified();
                }, out var restoreFailure))
                    return TextCommandResult.Error("Equipment was restored after an update failure: " + restoreFailure);

                var names = string.Join(", ", equipment.Where(s => s is not null).Select(s => s.Collectible.Code.Path));
                // For example, equipment of helmet, null, leggings reports only Pieces[1].
                var unmatched = Enumerable.Range(0, ArmorSpeedGenerator.Pieces.Length).Where(i => equipment[i] is null).Select(i => ArmorSpeedGenerator.Pieces[i]).ToArray();
                return TextCommandResult.Success("Equipped " + names + "." + (unmatched.Length == 0 ? "" : " Strict mode: no matching " + string.Join("/", unmatched) + "; those slots were cleared."));
            } catch (Exception ex) {
                _api.Logger.Warning("[RalvaTix] /fac speed: {0}", ex);
                return TextCommandResult.Error("Could not generate armor; the stand was unchanged. " + ex.GetBaseException().Message);
            }
        }

        internal static bool TryReplace(ItemSlot[] slots, ItemStack[] equipment, Action synchronize, out string failure)
        {
            if (slots.Length != 3 || equipment.Length != 3) throw new ArgumentException("Expected three armor slots.");
            // The snapshot is taken before any assignment so that a throwing synchronize can be
            // undone.
            var previous = slots.Select(s => s.Itemstack).ToArray();
            try {
                for (int i = 0; i < 3; i++) slots[i].Itemstack = equipment[i];
                synchronize();
                failure = "";
                return true;
            } catch (Exception ex) {
                // The old stacks go back before the retry, so the refresh shows them, and a retry
                // failure is appended to the message rather than thrown, so false is still
                // returned.
                for (int i = 0; i < 3; i++) slots[i].Itemstack = previous[i];
                failure = ex.GetBaseException().Message;
                try { synchronize(); } catch (Exception retryEx) { failure += " Refresh retry failed: " + retryEx.GetBaseException().Message; }
                return false;
            }
        }
    }
}
