using UnityEngine;
using Xunit;

// The game's own collision shapes (src/CollisionUtils.cs, Obb, Circle, Capsule) on the XZ plane.
public class CollisionTests
{
    static Obb Box(float x, float z, float rot) => new Obb { Center = new Vector3(x, 0, z), Size = new Vector3(2, 1, 4), Rotation = rot };

    [Fact]
    public void RotatedBoxesOverlapOnlyWhenTheirShapesMeet()
    {
        // 2.5 apart on x: the boxes' outer circles meet, but aligned 2-wide boxes don't.
        Assert.False(CollisionUtils.OverlapsXZ(Box(0, 0, 0), Box(2.5f, 0, 0)));
        // Turned 90 degrees the second box is 4 wide and reaches the first.
        Assert.True(CollisionUtils.OverlapsXZ(Box(0, 0, 0), Box(2.5f, 0, 90)));
        // Height is ignored.
        Assert.True(CollisionUtils.OverlapsXZ(Box(0, 0, 0), new Obb { Center = new Vector3(1.5f, 10, 0), Size = new Vector3(2, 1, 4) }));
    }

    [Fact]
    public void CircleAndCapsuleAgainstABox()
    {
        Assert.True(CollisionUtils.OverlapsXZ(Box(0, 0, 0), new Circle { Center = new Vector3(1.5f, 0, 0), Radius = 0.6f }));
        Assert.False(CollisionUtils.OverlapsXZ(Box(0, 0, 0), new Circle { Center = new Vector3(1.5f, 0, 2.5f), Radius = 0.6f }));
        // A long capsule beside the box (x from 0.5) touches it; one that starts at x 2.3 doesn't.
        Assert.True(CollisionUtils.OverlapsXZ(Box(0, 0, 0), new Capsule { CenterA = new Vector3(3, 0, -5), CenterB = new Vector3(3, 0, 5), Radius = 2.5f }));
        Assert.False(CollisionUtils.OverlapsXZ(Box(0, 0, 0), new Capsule { CenterA = new Vector3(3.5f, 0, -5), CenterB = new Vector3(3.5f, 0, 5), Radius = 1.2f }));
    }
}
