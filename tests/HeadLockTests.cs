/*
 * Tests of the jousting helmet head lock through the game code it patches: the example's player
 * rig runs client frames with the mod's client systems started.
 */
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Xunit;

namespace RalvaTix.Tests;

public sealed class HeadLockTests : IDisposable
{
    private readonly World world = Host.BuildWorld();
    private readonly List<ModSystem> systems;
    private readonly Rig rig;

    public HeadLockTests()
    {
        systems = Host.Start(world.Api, EnumAppSide.Client);
        rig = Host.BuildRig(world.Player);
    }

    public void Dispose() => systems.ForEach(s => s.Dispose());

    private static float[] Rest(ElementPose pose) => pose.ForElement.GetLocalTransformMatrix(0);

    /// <summary>Runs a frame and tells, for Torso, Neck, Head and Face, which were drawn at rest.</summary>
    private bool[] Frame()
    {
        rig.Manager.OnClientFrame(0.016f);
        return [.. rig.Poses.Select(p => p.AnimModelMatrix.SequenceEqual(Rest(p)))];
    }

    [Fact]
    public void HelmetHoldsHeadNeckAndBelowAtRestUntilTakenOff()
    {
        Assert.Equal([false, false, false, false], Frame());
        rig.Character[12].Itemstack = new(rig.Helmet);
        Assert.Equal([false, true, true, true], Frame());
        rig.Character[12].Itemstack = null;
        Assert.Equal([false, false, false, false], Frame());
    }

    [Fact]
    public void HelmetWithoutTheAttributeOrAShortInventoryLocksNothing()
    {
        rig.Character[12].Itemstack = new(new Item { Attributes = new(JObject.Parse("""{"faJousting":{"lockHead":false}}""")) });
        Assert.Equal([false, false, false, false], Frame());
        world.Player.InventoryManager.Inventories["character"] = new InventoryGeneric(12);
        Assert.Equal([false, false, false, false], Frame());
    }

    [Fact]
    public void NewHeadAndNeckPosesAreBoundAnew()
    {
        rig.Character[12].Itemstack = new(rig.Helmet);
        Frame();
        var oldNeck = rig.Poses[1];
        var newNeck = new ElementPose { ForElement = oldNeck.ForElement, ChildElementPoses = oldNeck.ChildElementPoses, degX = 30 };
        rig.Poses[0].ChildElementPoses[0] = newNeck;
        rig.Manager.OnClientFrame(0.016f);
        Assert.Equal(Rest(newNeck), newNeck.AnimModelMatrix);
        // The replaced pose no longer follows the helmet.
        Assert.NotEqual(Rest(oldNeck), oldNeck.ForElement.GetLocalTransformMatrix(0, tf: oldNeck));
    }
}
