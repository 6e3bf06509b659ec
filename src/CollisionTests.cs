/*
 * Each frame, reduces the assigned box, sphere and capsule colliders to flat shapes. It stores
 * whether box A overlaps box B, the circle and the capsule in the XZ plane, so the results show in
 * the Inspector.
 */
using UnityEngine;

public class CollisionTests : MonoBehaviour
{
    public BoxCollider BoxA;
    public BoxCollider BoxB;

    public SphereCollider Sphere;

    public CapsuleCollider Capsule;

    [ReadOnly] public bool IsOverlappingBoxBox;
    [ReadOnly] public bool IsOverlappingBoxCircle;
    [ReadOnly] public bool IsOverlappingBoxCapsule;

    /// <summary>
    /// Uses world center and lossy-scaled size, and keeps only the Y euler angle, so tilt around X
    /// or Z is ignored.
    /// </summary>
    private Obb BoxToObb(BoxCollider box)
    {
        return new Obb
        {
            Center = box.transform.TransformPoint(box.center),
            Size = Vector3.Scale(box.size, box.transform.lossyScale),
            Rotation = box.transform.eulerAngles.y
        };
    }

    /// <summary>
    /// The radius uses only the X component of lossy scale, so a sphere scaled unevenly takes its X
    /// scale.
    /// </summary>
    private Circle SphereToCircle(SphereCollider sphere)
    {
        return new Circle
        {
            Center = sphere.transform.TransformPoint(sphere.center),
            Radius = sphere.radius * sphere.transform.lossyScale.x
        };
    }

    /// <summary>
    /// Direction 0, 1 and 2 select local X, Y and Z. The segment ends sit half a unit either side
    /// of the center, and the radius is used without scaling.
    /// </summary>
    private Capsule Capsule3dToCapsule(CapsuleCollider capsule)
    {
        var dir = capsule.direction == 0 ? Vector3.right : capsule.direction == 1 ? Vector3.up : Vector3.forward;
        var localPointA = capsule.center + 0.5f * dir;
        var localPointB = capsule.center - 0.5f * dir;

        return new Capsule
        {
            CenterA = capsule.transform.TransformPoint(localPointA),
            CenterB = capsule.transform.TransformPoint(localPointB),
            Radius = capsule.radius
        };
    }

    // Update is called once per frame
	void Update ()
	{
	    var aObb = BoxToObb(BoxA);
	    var bObb = BoxToObb(BoxB);
	    var circle = SphereToCircle(Sphere);
	    var capsule = Capsule3dToCapsule(this.Capsule);

	    for (int i = 0; i < 1; ++i)
	    {
	        IsOverlappingBoxBox = CollisionUtils.OverlapsXZ(aObb, bObb);
	        IsOverlappingBoxCircle = CollisionUtils.OverlapsXZ(aObb, circle);
	        IsOverlappingBoxCapsule = CollisionUtils.OverlapsXZ(aObb, capsule);
        }
	}
}
