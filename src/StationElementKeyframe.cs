/*
 * Stores a construction progress value with its own copy of a shape element's bounds.
 */
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace RalvaTix;

/// <summary>One named shape element's bounds from zero to full construction progress.</summary>
public sealed class StationElementKeyframe
{
    private readonly Cuboidf box;
    public StationElementKeyframe(float progress, Cuboidf box)
    {
        Progress = progress;
        this.box = new Cuboidf(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
    }
    public float Progress { get; }
    /// <summary>
    /// Each read returns a new copy, so callers cannot alter the stored bounds.
    /// </summary>
    public Cuboidf Box => new(box.X1, box.Y1, box.Z1, box.X2, box.Y2, box.Z2);
}
