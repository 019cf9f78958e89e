/*
 * Holds a player's head and neck animation poses, and every pose beneath them, at rest while that
 * player wears a head-locking helmet, on the client only. A prefix on the animation manager's
 * per-frame update reads the character inventory and binds the Head and Neck poses, with their
 * descendants, to one shared lock state. A prefix on the shape element's local transform then
 * swaps any bound pose whose state is locked for a blank rest pose. Both lookups are weak tables,
 * so their entries do not keep animators or poses alive.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace RalvaTix;

// Holds the head and neck poses at rest while a head-locking jousting helmet is worn.
public sealed class JoustingHelmetHeadLock : ModSystem
{
    private const string PatchId = "ralvatix.joustinghelmetheadlock";

    /// <summary>
    /// One instance is shared by an animator and all poses bound to it, so changing Locked here
    /// releases or holds every bound pose at once.
    /// </summary>
    private sealed class LockState
    {
        internal bool Locked;
        internal ElementPose Head;
        internal ElementPose Neck;
    }

    private static ConditionalWeakTable<IAnimator, LockState> animators = new();
    private static ConditionalWeakTable<ElementPose, LockState> poses = new();
    private static readonly ElementPose RestPose = new();

    private HarmonyLib.Harmony harmony;

    public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

    public override void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api)
    {
        try
        {
            harmony = new HarmonyLib.Harmony(PatchId);
            harmony.Patch(
                AccessTools.Method(typeof(AnimationManager), "OnClientFrame"),
                prefix: new HarmonyMethod(typeof(JoustingHelmetHeadLock), nameof(BeforeFrame)));
            harmony.Patch(
                AccessTools.Method(typeof(ShapeElement), nameof(ShapeElement.GetLocalTransformMatrix)),
                prefix: new HarmonyMethod(typeof(JoustingHelmetHeadLock), nameof(BeforeTransform)));
        }
        catch (Exception ex)
        {
            // Removes any patch already applied before the failure, so the lock never runs
            // half-installed.
            Dispose();
            api.Logger.Warning("[FA-Core] Jousting helmet head lock disabled: {0}", ex.Message);
        }
    }

    public override void Dispose()
    {
        harmony?.UnpatchAll(PatchId);
        harmony = null;
        animators = new();
        poses = new();
    }

    private static void BeforeFrame(AnimationManager __instance, Entity ___entity)
    {
        if (___entity is not EntityPlayer player || __instance.Animator == null) return;
        PrepareFrame(__instance.Animator, player.Player?.InventoryManager?.GetOwnInventory("character"));
    }

    internal static bool HasLockingHelmet(IInventory inventory)
    {
        const int headSlot = 12;
        // Any null along the chain, or a missing attribute, compares unequal to true and yields
        // false.
        return inventory is { Count: > headSlot } && inventory[headSlot]?.Itemstack?.Collectible?.Attributes?["faJousting"]["lockHead"].AsBool() == true;
    }

    internal static void PrepareFrame(IAnimator animator, IInventory inventory)
    {
        LockState state = animators.GetValue(animator, _ => new LockState());
        state.Locked = HasLockingHelmet(inventory);
        if (!state.Locked) return;

        var head = animator.GetPosebyName("Head", StringComparison.InvariantCultureIgnoreCase);
        var neck = animator.GetPosebyName("Neck", StringComparison.InvariantCultureIgnoreCase);
        // Pose objects are unchanged, so the existing bindings are still valid.
        if (ReferenceEquals(head, state.Head) && ReferenceEquals(neck, state.Neck)) return;

        // Releases poses still bound to the old state, such as replaced poses no longer in the
        // tree. A fresh state is built because those stale poses keep pointing at the old one.
        state.Locked = false;
        state = new LockState { Locked = true, Head = head, Neck = neck };
        // ConditionalWeakTable.Add throws on an existing key, so the old entry is removed first.
        animators.Remove(animator);
        animators.Add(animator, state);
        Bind(head, state);
        Bind(neck, state);
    }

    private static void Bind(ElementPose pose, LockState state)
    {
        if (pose == null) return;
        poses.Remove(pose);
        poses.Add(pose, state);
        // Recursion binds every descendant pose, so the whole subtree is held.
        foreach (var child in pose.ChildElementPoses) Bind(child, state);
    }

    private static void BeforeTransform(ref ElementPose tf)
    {
        // When the helmet comes off, the state is unlocked and bound poses pass through untouched.
        if (tf != null && poses.TryGetValue(tf, out LockState state) && state.Locked) tf = RestPose;
    }
}
