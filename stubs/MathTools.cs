/*
 * Stand-in for the game's math types (Vintagestory.API.MathTools): a float box and a block
 * position that compares by value.
 */
namespace Vintagestory.API.MathTools;

public sealed class Cuboidf(float x1, float y1, float z1, float x2, float y2, float z2)
{
    public float X1 = x1, Y1 = y1, Z1 = z1, X2 = x2, Y2 = y2, Z2 = z2;
}

public sealed record BlockPos(int X, int Y, int Z);
