/*
 * Checks ConveyorPath geometry for a straight belt and for quarter-turn curves, and the spacing
 * rule in ConveyorRules.Blocked. Paths are local: travel starts along +z at the belt surface
 * height Surface. Advance moves a point along the path, keeping its height and sideways offset,
 * and returns the heading yaw and any distance left past the exit.
 */
using Brasatro.Core;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Core;

public class ConveyorPathTests
{
    const float S = ConveyorPath.Surface;
    static readonly float R = ConveyorPath.CurveRadius;

    /// <summary>
    /// Compares positions within 1e-3 and prints both vectors when they differ.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");

    [Fact]
    public void Straight_runs_along_z_between_its_ends()
    {
        var p = new ConveyorPath(ConveyorShape.Straight, 2f);
        Near(new Vector3(0f, S, -1f), p.Entry);
        Near(new Vector3(0f, S, 1f), p.Exit);

        // From z 0.5, a 0.3 step reaches 0.8 with nothing over; a 0.8 step stops at the exit (z 1)
        // and reports 0.3 over. In both, x 0.2 and height 1 are kept, not snapped to the surface.
        var moved = p.Advance(new Vector3(0.2f, 1f, 0.5f), 0.3f, out var yaw, out var over);
        Near(new Vector3(0.2f, 1f, 0.8f), moved);
        Assert.Equal(0f, over);
        moved = p.Advance(new Vector3(0.2f, 1f, 0.5f), 0.8f, out yaw, out over);
        Near(new Vector3(0.2f, 1f, 1f), moved);
        Assert.Equal(0.3f, over, 4);
        Assert.Equal(0f, yaw);
    }

    [Theory]
    [InlineData(0f, 0.9f, -1f, true)]
    [InlineData(0f, 0.9f, 0.99f, true)]
    [InlineData(0f, 0.9f, 1f, false)]
    [InlineData(0f, 0.9f, -1.1f, false)]
    [InlineData(0.45f, 0.9f, 0f, false)]
    [InlineData(0f, 0.7f, 0f, false)]
    [InlineData(0f, 1.6f, 0f, false)]
    public void Straight_contains_only_points_over_the_belt(float x, float y, float z, bool inside)
    {
        // A length-2 belt covers z from -1 up to but not including 1. Points 0.45 to the side, or
        // at heights 0.7 and 1.6, fall outside; 0.9 lies inside.
        Assert.Equal(inside, new ConveyorPath(ConveyorShape.Straight, 2f).Contains(new Vector3(x, y, z)));
    }

    [Theory]
    [InlineData(ConveyorShape.CurveRight, 1f)]
    [InlineData(ConveyorShape.CurveLeft, -1f)]
    public void Curve_turns_a_quarter_toward_its_side(ConveyorShape shape, float side)
    {
        // The bend is a quarter circle of radius R: length R·π/2, exit at (side·R, S, R), leaving
        // along ±x.
        var p = new ConveyorPath(shape);
        Assert.Equal(R * Mathf.PI / 2f, p.Length, 4);
        Near(new Vector3(side * R, S, R), p.Exit);
        Near(new Vector3(side, 0f, 0f), p.ExitDirection);
        Near(Vector3.forward, p.Direction(p.Entry));
        // Just before the exit the direction already points along the exit side.
        Near(new Vector3(side, 0f, 0f), p.Direction(new Vector3(side * R, S, R - 0.001f)));

        // 45 degrees round the bend: half way along, on the middle line.
        var mid = new Vector3(side * R * (1f - Mathf.Cos(Mathf.PI / 4f)), S, R * Mathf.Sin(Mathf.PI / 4f));
        // The 45 degree point on the centre line is half the length along, with lateral offset 0.
        Assert.Equal(p.Length / 2f, p.Along(mid), 3);
        Assert.Equal(0f, p.Lateral(mid), 3);
        // Lateral offset is positive toward the side away from the bend, for either curve.
        Assert.Equal(0.2f, p.Lateral(new Vector3(-side * 0.2f, S, 0f)), 4);
        Assert.Equal(-0.2f, p.Lateral(new Vector3(side * 0.2f, S, 0f)), 4);

        // Going past the end stops at the exit, with yaw ±90 and the 0.25 excess reported; half
        // the length gives yaw ±45 with nothing over.
        var end = p.Advance(p.Entry, p.Length + 0.25f, out var yaw, out var over);
        Near(p.Exit, end);
        Assert.Equal(side * 90f, yaw, 2);
        Assert.Equal(0.25f, over, 3);
        p.Advance(p.Entry, p.Length / 2f, out yaw, out over);
        Assert.Equal(side * 45f, yaw, 2);
        Assert.Equal(0f, over);
    }

    [Theory]
    [InlineData(0.1f, 0.5f, true)]
    [InlineData(-0.35f, -0.012f, false)]
    [InlineData(0.5f, 0.1f, false)]
    [InlineData(-0.5f, 0.1f, false)]
    [InlineData(0.9667f, 1.0567f, true)]
    [InlineData(1.1667f, 1.0667f, false)]
    public void Right_curve_contains_points_between_entry_and_exit_within_the_width(float x, float z, bool inside)
    {
        // Points before the entry, beyond the exit or wider than the belt on either side are
        // outside.
        Assert.Equal(inside, new ConveyorPath(ConveyorShape.CurveRight).Contains(new Vector3(x, 1f, z)));
    }

    [Theory]
    [InlineData(0f, 0.3f, true)]
    [InlineData(0f, 0.6f, false)]
    [InlineData(0f, -0.2f, false)]
    [InlineData(0.3f, 0.005f, false)]
    public void A_lump_ahead_within_spacing_blocks(float dx, float dz, bool blocked)
    {
        var current = new Vector3(0f, 1f, 0f);
        var next = new Vector3(0f, 1f, 0.05f);
        var other = new Vector3(dx, 1.4f, dz);
        // The lump moves 0.05 forward along +z. Another lump 0.3 ahead blocks it, even 0.4 higher;
        // one 0.6 ahead, one behind, or one 0.3 to the side does not.
        Assert.Equal(blocked, ConveyorRules.Blocked(next, current, Vector3.forward, other));
    }
}
