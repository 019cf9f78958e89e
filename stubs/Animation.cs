/*
 * Stand-in for the game's client animation (Vintagestory.API.Common), not a renderer: a tree of
 * element poses with animated offsets, and an animation manager whose per-frame update computes
 * each pose's local transform from its shape element's rest values and the pose's offsets.
 */
using System.Runtime.CompilerServices;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Common;

public class ShapeElement
{
    public string Name { get; set; }
    public double[] From { get; set; } = [0, 0, 0];
    public double RotationX { get; set; }
    public double RotationY { get; set; }
    public double RotationZ { get; set; }

    /// <summary>
    /// A column-major 4x4 matrix: rotation Z * Y * X, then translation, each the element's rest
    /// value plus the pose's offset, so a blank pose gives the rest matrix.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float[] GetLocalTransformMatrix(int animVersion, float[] output = null, ElementPose tf = null)
    {
        tf ??= new ElementPose();
        output ??= new float[16];
        double x = (RotationX + tf.degX) * Math.PI / 180, y = (RotationY + tf.degY) * Math.PI / 180, z = (RotationZ + tf.degZ) * Math.PI / 180;
        double cx = Math.Cos(x), sx = Math.Sin(x), cy = Math.Cos(y), sy = Math.Sin(y), cz = Math.Cos(z), sz = Math.Sin(z);
        double[] matrix = [
            cy * cz, cy * sz, -sy, 0,
            sx * sy * cz - cx * sz, sx * sy * sz + cx * cz, sx * cy, 0,
            cx * sy * cz + sx * sz, cx * sy * sz - sx * cz, cx * cy, 0,
            From[0] + tf.translateX, From[1] + tf.translateY, From[2] + tf.translateZ, 1];
        for (int i = 0; i < 16; i++) output[i] = (float)matrix[i];
        return output;
    }
}

public class ElementPose
{
    public ShapeElement ForElement;
    public List<ElementPose> ChildElementPoses = [];
    public float degX, degY, degZ, translateX, translateY, translateZ;
    /// <summary>The local transform computed in the last frame.</summary>
    public float[] AnimModelMatrix = new float[16];
}

public interface IAnimator
{
    List<ElementPose> RootPoses { get; }
    ElementPose GetPosebyName(string name, StringComparison stringComparison = StringComparison.InvariantCultureIgnoreCase);
}

public sealed class Animator : IAnimator
{
    public List<ElementPose> RootPoses { get; } = [];
    public ElementPose GetPosebyName(string name, StringComparison stringComparison = StringComparison.InvariantCultureIgnoreCase) =>
        Find(RootPoses, name, stringComparison);
    private static ElementPose Find(List<ElementPose> poses, string name, StringComparison comparison) =>
        poses.Find(p => string.Equals(p.ForElement.Name, name, comparison))
        ?? poses.Select(p => Find(p.ChildElementPoses, name, comparison)).FirstOrDefault(p => p is not null);
}

public class AnimationManager(Entity entity)
{
    private readonly Entity entity = entity;
    public IAnimator Animator { get; set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClientFrame(float dt) => Compute(Animator.RootPoses);

    private static void Compute(List<ElementPose> poses)
    {
        foreach (var pose in poses)
        {
            pose.ForElement.GetLocalTransformMatrix(0, pose.AnimModelMatrix, tf: pose);
            Compute(pose.ChildElementPoses);
        }
    }
}
