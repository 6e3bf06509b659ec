/*
 * Holds a flattened, mostly X/Z description of one box, sphere or capsule collider placed along a
 * track, belonging to a car or a prop. The Set methods fill it from a track distance, lateral
 * offset and Y rotation plus the collider's dimensions, scaling prop shapes by the transform's
 * local scale. Each of them ends by deriving WorldPositionX. SetData either copies another
 * instance or sets box fields directly. Lerp blends the track placement between two snapshots and
 * takes the shape from the second.
 */
using UnityEngine;
using UnityEngine.Jobs;

public class ColliderData
{
    /// <summary>
    /// The shape tag is set by each of the three shape setters; neither SetData overload changes
    /// it.
    /// </summary>
    public enum ColliderType
    {
        Box,
        Sphere,
        Capsule
    }

    // Dynamic (change per frame)
    public float CurrentDistance;
    /// <summary>
    /// LateralOffset is the base of WorldPositionX, and EulerAnglesY is in degrees, converted with
    /// Deg2Rad where it is used.
    /// </summary>
    public float LateralOffset;
    public float EulerAnglesY;

    // Statics
    public float ColliderCenterX;
    public float ColliderCenterZ;
    public float ColliderRadius;

    public float BoxSizeX;
    public float BoxSizeZ;

    public float CapsuleCenterAX;
    public float CapsuleCenterAZ;
    public float CapsuleCenterBX;
    public float CapsuleCenterBZ;
    public float CapsuleHeight;
    public int CapsuleDirection; //Direction of the Capsule. 0:X-Axis, 1:Y-Axis, 2:Z-Axis
    public Quaternion Rotation;

    public float LocalPosX;
    public float LocalPosY;
    public float LocalPosZ;

    public float TrackStartPercent;

    /// <summary>
    /// The car owner; when no TransformAccess is given, box data reads its local position from this
    /// object's transform.
    /// </summary>
    public CarCollidable Collidable;
    public PropCollidable PropCollidable;
    public int PropColliderIndex;
    public bool IsProp;
    public ColliderType CollType;
    public int PropCollisionId;
    public float WorldPositionX;

    public ColliderData() {}

    /// <summary>
    /// Car box constructor: there is no prop, and the position is read from the car's transform, so
    /// collidable must not be null.
    /// </summary>
    public ColliderData(float currentDistance, float lateralOffset, float eulerAnglesY, float boxCenterX, float boxCenterZ, float boxSizeX, float boxSizeZ, CarCollidable collidable, float trackStartPercent)
    {
        SetBoxData(currentDistance, lateralOffset, eulerAnglesY, boxCenterX, boxCenterZ, boxSizeX, boxSizeZ, collidable, null, trackStartPercent);
    }

    public void SetBoxData(float currentDistance, float lateralOffset, float eulerAnglesY, float boxCenterX, float boxCenterZ, float boxSizeX, float boxSizeZ, CarCollidable collidable, PropCollidable propCollidable, float trackStartPercent, bool useTransformAccess = false, TransformAccess transformAccess = default(TransformAccess))
    {
        CurrentDistance = currentDistance;
        LateralOffset = lateralOffset;
        EulerAnglesY = eulerAnglesY;
        Collidable = collidable;
        PropCollidable = propCollidable;

        ColliderCenterX = boxCenterX;
        ColliderCenterZ = boxCenterZ;

        BoxSizeX = boxSizeX;
        BoxSizeZ = boxSizeZ;

        // A TransformAccess supplies position and scale; otherwise the car's transform is read.
        if (useTransformAccess)
        {
            LocalPosX = transformAccess.localPosition.x;
            LocalPosY = transformAccess.localPosition.y;
            LocalPosZ = transformAccess.localPosition.z;

            // Prop boxes are scaled per axis, X by localScale.x and Z by localScale.z.
            if (propCollidable != null)
            {
                ColliderCenterX *= transformAccess.localScale.x;
                ColliderCenterZ *= transformAccess.localScale.z;
                BoxSizeX *= transformAccess.localScale.x;
                BoxSizeZ *= transformAccess.localScale.z; 
            }
        }
        else
        {
            // This branch dereferences collidable, so a box set up without TransformAccess needs a
            // non-null collidable.
            LocalPosX = collidable.transform.localPosition.x;
            LocalPosY = collidable.transform.localPosition.y;
            LocalPosZ = collidable.transform.localPosition.z;
        }

        CollType = ColliderType.Box;        
        TrackStartPercent = trackStartPercent;

        float eulerAnglesYRad = EulerAnglesY * Mathf.Deg2Rad;
        if (collidable != null)
        {
            // Worked example: offset 2, center X 0.5, yaw 60° (cos 0.5) and local X 1 give 2 +
            // 0.25 + 1 = 3.25.
            WorldPositionX = LateralOffset + ColliderCenterX * Mathf.Cos(eulerAnglesYRad) + LocalPosX;
        }
        else
        {
            // Boxes without a car owner take only the lateral offset, ignoring the center and
            // local position.
            WorldPositionX = LateralOffset;
        }
    }

    public void SetCapsuleData(float currentDistance, float lateralOffset, float eulerAnglesY, float colliderCenterX, float colliderCenterZ, float capsuleCenterAX, float capsuleCenterAZ, float capsuleCenterBX, float capsuleCenterBZ, float colliderRadius, float capsuleHeight, int capsuleDirection, PropCollidable propCollidable, float trackStartPercent, TransformAccess transformAccess)
    {
        //Lets get A and B position of this capsule
        Vector3 dir = capsuleDirection == 0 ? new Vector3(1, 0, 0) : capsuleDirection == 1 ? new Vector3(0, 1, 0) : new Vector3(0, 0, 1);
        // Each capsule endpoint sits half the height minus the radius from the center along the
        // axis, scaled by localScale.x. With height 4, radius 1, scale 1 and direction 0, A is
        // center + (1,0,0) and B is center − (1,0,0). Any direction value other than 0 or 1
        // selects Z.
        Vector3 colliderCenter = new Vector3(colliderCenterX * transformAccess.localScale.x, 0, colliderCenterZ * transformAccess.localScale.z);
        Vector3 capA = colliderCenter + (capsuleHeight * 0.5f - colliderRadius) * transformAccess.localScale.x * dir;
        Vector3 capB = colliderCenter - (capsuleHeight * 0.5f - colliderRadius) * transformAccess.localScale.x * dir;

        CurrentDistance = currentDistance;
        LateralOffset = lateralOffset;
        EulerAnglesY = eulerAnglesY;

        PropCollidable = propCollidable;
        ColliderCenterX = colliderCenterX * transformAccess.localScale.x;
        ColliderCenterZ = colliderCenterZ * transformAccess.localScale.z;

        CapsuleCenterAX = capA.x;
        CapsuleCenterAZ = capA.z;
        CapsuleCenterBX = capB.x;
        CapsuleCenterBZ = capB.z;

        // Radius and height scale by X only, as the endpoint offsets do.
        ColliderRadius = colliderRadius * transformAccess.localScale.x;
        CapsuleHeight = capsuleHeight * transformAccess.localScale.x;
        CapsuleDirection = capsuleDirection;

        LocalPosX = transformAccess.localPosition.x;
        LocalPosY = transformAccess.localPosition.y;
        LocalPosZ = transformAccess.localPosition.z;

        CollType = ColliderType.Capsule;        
        TrackStartPercent = trackStartPercent;

        // The local position read above ends as zero, so WorldPositionX is the lateral offset
        // alone.
        LocalPosX = 0;
        LocalPosY = 0;
        LocalPosZ = 0;
        WorldPositionX = LateralOffset;
    }

    public void SetSphereData(float currentDistance, float lateralOffset, float eulerAnglesY, float colliderCenterX, float colliderCenterZ, float colliderRadius, PropCollidable propCollidable, float trackStartPercent, TransformAccess transformAccess)
    {
        CurrentDistance = currentDistance;
        LateralOffset = lateralOffset;
        EulerAnglesY = eulerAnglesY;
        PropCollidable = propCollidable;

        ColliderCenterX = colliderCenterX * transformAccess.localScale.x;
        ColliderCenterZ = colliderCenterZ * transformAccess.localScale.z;

        ColliderRadius = colliderRadius * transformAccess.localScale.x;

        LocalPosX = transformAccess.localPosition.x;
        LocalPosY = transformAccess.localPosition.y;
        LocalPosZ = transformAccess.localPosition.z;

        CollType = ColliderType.Sphere;        
        TrackStartPercent = trackStartPercent;

        // As with capsules, spheres end with a zero local position and use the lateral offset as
        // WorldPositionX.
        LocalPosX = 0;
        LocalPosY = 0;
        LocalPosZ = 0;
        WorldPositionX = LateralOffset;
    }

    /// <summary>
    /// Leaves CollType, IsProp, PropColliderIndex, PropCollisionId, Rotation, CapsuleHeight and
    /// CapsuleDirection as they were.
    /// </summary>
    public void SetData(ColliderData data)
    {
        CurrentDistance = data.CurrentDistance;
        LateralOffset = data.LateralOffset;
        EulerAnglesY = data.EulerAnglesY;
        Collidable = data.Collidable;

        ColliderCenterX = data.ColliderCenterX;
        ColliderCenterZ = data.ColliderCenterZ;

        ColliderRadius = data.ColliderRadius;

        CapsuleCenterAX = data.CapsuleCenterAX;
        CapsuleCenterAZ = data.CapsuleCenterAZ;
        CapsuleCenterBX = data.CapsuleCenterBX;
        CapsuleCenterBZ = data.CapsuleCenterBZ;

        BoxSizeX = data.BoxSizeX;
        BoxSizeZ = data.BoxSizeZ;

        LocalPosX = data.LocalPosX;
        LocalPosY = data.LocalPosY;
        LocalPosZ = data.LocalPosZ;

        TrackStartPercent = data.TrackStartPercent;

        WorldPositionX = data.WorldPositionX;

        PropCollidable = data.PropCollidable;
    }

    /// <summary>
    /// A box-only update with an explicit local position. Unlike SetBoxData it always applies the
    /// cosine term, and it leaves PropCollidable and CollType unchanged.
    /// </summary>
    public void SetData(float currentDistance, float lateralOffset, float eulerAnglesY, float boxCenterX, float boxCenterZ, float boxSizeX, float boxSizeZ, CarCollidable collidable, float trackStartPercent, float x, float y, float z)
    {
        CurrentDistance = currentDistance;
        LateralOffset = lateralOffset;
        EulerAnglesY = eulerAnglesY;
        Collidable = collidable;

        ColliderCenterX = boxCenterX;
        ColliderCenterZ = boxCenterZ;

        BoxSizeX = boxSizeX;
        BoxSizeZ = boxSizeZ;

        LocalPosX = x;
        LocalPosY = y;
        LocalPosZ = z;

        TrackStartPercent = trackStartPercent;

        float eulerAnglesYRad = EulerAnglesY * Mathf.Deg2Rad;
        WorldPositionX = LateralOffset + ColliderCenterX * Mathf.Cos(eulerAnglesYRad) +  LocalPosX;
    }

    /// <summary>
    /// Blends distance, offset, yaw and track percent. LerpAngle takes the short way round: 350° to
    /// 10° at 0.5 gives 360°, that is 0°, not 180°. Shape, owner and local position come from max
    /// alone, and the result is written as box data.
    /// </summary>
    public void Lerp(ColliderData min, ColliderData max, float factor)
    {
        float currDist = Mathf.Lerp(min.CurrentDistance, max.CurrentDistance, factor);
        float lateralOffset = Mathf.Lerp(min.LateralOffset, max.LateralOffset, factor);
        float eulerAnglesY = Mathf.LerpAngle(min.EulerAnglesY, max.EulerAnglesY, factor);       
        float trackStartPercent = Mathf.Lerp(min.TrackStartPercent, max.TrackStartPercent, factor);

        SetData(currDist, lateralOffset, eulerAnglesY, max.ColliderCenterX, max.ColliderCenterZ, max.BoxSizeX, max.BoxSizeZ, max.Collidable, trackStartPercent, max.LocalPosX, max.LocalPosY, max.LocalPosZ);
    }
}
