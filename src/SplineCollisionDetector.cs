/*
 * Detects contacts between one owning car and other cars or track props, using distances along a
 * looping spline instead of world positions, and turns them into enter, stay and exit callbacks.
 * Sweep predicts one frame ahead by sampling between last-frame and next-frame collider data of
 * nearby cars. Update tests the cars' current overlaps and then the props. Both passes send their
 * hits to SplineCollisionManager rather than keeping them. Hits recorded through
 * RegisterCollisionThisFrame are compared by RunDetectedCollisions and RunDetectedPropCollisions
 * with the contact state kept across frames, and ClearCollisionsThisFrame empties the per-frame
 * buffers. Init must run first because it sizes every per-car array and subscribes to game start;
 * until that event fires, Sweep and Update do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Manager;
using Branevia.HorizonChase.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Each instance belongs to the BaseCar given to Init, and its per-car arrays are indexed by
/// CarCollisionId, so ids must lie between 0 and the car count minus one.
/// </summary>
public class SplineCollisionDetector
{
    /// <summary>
    /// When false, Sweep, Update and UpdateProps return at once, and the other cars' detectors skip
    /// this car in their loops.
    /// </summary>
    public bool Active { get; set; }
    /// <summary>
    /// Smallest front distance among the cars Sweep predicted a hit with; Sweep leaves it at
    /// PositiveInfinity when nothing is hit.
    /// </summary>
    public float HitDistance;
    /// <summary>
    /// Lateral offset of the hit with the smallest magnitude; the comparison uses Mathf.Abs but the
    /// stored value keeps its sign.
    /// </summary>
    public float LateralHitDistance;
    /// <summary>
    /// Set only by SetPredictionRollbackValues, from SweepHit.
    /// </summary>
    public bool SweepHitFront;
    public bool SweepHitLateral;
    /// <summary>
    /// Cleared at the start of each Sweep and set by PredictionSweep when a predicted overlap ends
    /// inside the sampled range.
    /// </summary>
    public bool SweepHit;
    public BaseCar Owner { get; private set; }

    /// <summary>
    /// Raised through SafeCall from the TriggerCollision overloads; for cars the collidable comes
    /// from GetTrackCollidable, for props it is the prop's PropCollidable.
    /// </summary>
    public Action<Collidable, CollisionHitData.HitSide> 
        onTriggerEnter;
    public Action<Collidable> onTriggerStay;
    public Action<Collidable> onTriggerExit;

    /// <summary>
    /// Contact state that persists across frames, indexed by CarCollisionId; set on enter and
    /// cleared on exit.
    /// </summary>
    private bool[] _isColliding;
    /// <summary>
    /// Filled from index 0 without gaps, so RunDetectedCollisions treats the first null as the end
    /// of this frame's hits.
    /// </summary>
    private BaseCar[] _collisionsThisFrame;
    /// <summary>
    /// Parallel to _collisionsThisFrame: entry i is the side of hit i.
    /// </summary>
    private CollisionHitData.HitSide[] _collisionsThisFrameSide;
    /// <summary>
    /// Same hits keyed by CarCollisionId, so a check for one car needs no scan.
    /// </summary>
    private bool[] _collisionsThatExistsThisFrame;
    private List<ColliderData> _propCollisionsThisFrame;
    /// <summary>
    /// Props in contact across frames; lookups use List.Contains, so ColliderData equality decides
    /// what counts as the same prop.
    /// </summary>
    private List<ColliderData> _isPropColliding;
    private List<CollisionHitData.HitSide> _propCollisionsThisFrameSide;
    /// <summary>
    /// Spline-distance window beyond which cars are not tested at all; props use the wider window
    /// below.
    /// </summary>
    private const float _detectionDistance = 1.3f;
    private const float _propDetectionDistance = 2.1f;

    private bool _gameStarted;
    /// <summary>
    /// Scratch buffers reused for every car in every sweep so that no data is allocated per pair;
    /// their contents are only meaningful inside one PredictionSweep call.
    /// </summary>
    private readonly ColliderData _thisNextData = new ColliderData();
    private readonly ColliderData _otherNextData = new ColliderData();
    private readonly ColliderData _thisLerpedData = new ColliderData();
    private readonly ColliderData _otherLerpedData = new ColliderData();
    private readonly ColliderData _convertedThisLastFrameData = new ColliderData();
    private readonly ColliderData _convertedThisNextData = new ColliderData();
    private readonly ColliderData _convertedOtherLastFrameData = new ColliderData();
    private readonly ColliderData _convertedOtherNextData = new ColliderData();
    /// <summary>
    /// Both values come from SplineCollisionManager.AproxLength in Init; the half is where a
    /// reference car is moved to when distances are recentred.
    /// </summary>
    private float _halfSplineLength;
    private float _splineLength;
    private int _thisFrameIndex;
    /// <summary>
    /// Loop bound for ClearCollisionsThisFrame; Init replaces the initial 20 with the real car
    /// count.
    /// </summary>
    private int _carsCount = 20;
    
    
    public ResettablePool<ColliderData> ResettablePool = new ResettablePool<ColliderData>(16);
    /// <summary>
    /// Last lerped sample that still overlapped, read once the sweep first finds a gap.
    /// </summary>
    private readonly ColliderData _lastData = new ColliderData();
    /// <summary>
    /// Movement per frame that maps to one sample in GetIncrementBySpeed.
    /// </summary>
    private float speedStepIncrement = 0.03f;
    /// <summary>
    /// Takes the next free slot and also flags the car's id, so the ordered list and the id lookup
    /// agree until ClearCollisionsThisFrame.
    /// </summary>
    public void RegisterCollisionThisFrame(BaseCar otherCar, CollisionHitData.HitSide side) {
        _collisionsThisFrame[_thisFrameIndex] = otherCar;
        _collisionsThisFrameSide[_thisFrameIndex] = side;
        _collisionsThatExistsThisFrame[otherCar.CarCollisionId] = true;
        _thisFrameIndex++;
    }

    /// <summary>
    /// Appends to two parallel lists without checking for duplicates.
    /// </summary>
    public void RegisterCollisionThisFrame(ColliderData propColliderData, CollisionHitData.HitSide side) {
        _propCollisionsThisFrame.Add(propColliderData);
        _propCollisionsThisFrameSide.Add(side);
    }

    /// <summary>
    /// Reflects only registrations made since the last ClearCollisionsThisFrame.
    /// </summary>
    public bool CollisionExistsThisFrame(BaseCar otherCar) {
        return _collisionsThatExistsThisFrame[otherCar.CarCollisionId];
    }

    public bool CollisionExistsThisFrame(ColliderData propColliderData)
    {
        return _propCollisionsThisFrame.Contains(propColliderData);
    }

    /// <summary>
    /// Needed between frames: without it, last frame's hits would count again and the exit checks
    /// in RunDetectedCollisions would never see a car as gone. Resetting _thisFrameIndex makes the
    /// next registrations start at slot 0.
    /// </summary>
    public void ClearCollisionsThisFrame() {
        for (int i = 0; i < _carsCount; i++) {
            _collisionsThisFrame[i] = null;
            _collisionsThisFrameSide[i] = CollisionHitData.HitSide.None;
            _collisionsThatExistsThisFrame[i] = false;
        }

        _propCollisionsThisFrame.Clear();
        _propCollisionsThisFrameSide.Clear();
        _thisFrameIndex = 0;
    }

    /// <summary>
    /// Arrays are sized from AllCars.Count at the time of this call, so cars whose CarCollisionId
    /// is at or above that count cannot be tracked. The start flag is set by the game's onGameStart
    /// event, not here.
    /// </summary>
    public void Init(BaseCar owner)
    {
        Owner = owner;
        RRApplication.Instance.Game.onGameStart += () => _gameStarted = true;
        _splineLength = SplineCollisionManager.AproxLength;
        _halfSplineLength = _splineLength * 0.5f;
        Active = true;
        var cars = RRApplication.Instance.Game.AllCars;
        _carsCount = cars.Count;

        _collisionsThisFrame = new BaseCar[_carsCount];
        _collisionsThisFrameSide = new CollisionHitData.HitSide[_carsCount];
        _collisionsThatExistsThisFrame = new bool[_carsCount];
        _propCollisionsThisFrame = new List<ColliderData>();
        _propCollisionsThisFrameSide = new List<CollisionHitData.HitSide>();
        _isPropColliding = new List<ColliderData>();
        _isColliding = new bool[_carsCount];
    }

    /// <summary>
    /// Predictive pass: resets the hit outputs, filters candidate cars, runs PredictionSweep on
    /// each remaining car and registers hits with the manager. It then stores the nearest front
    /// distance and the lateral offset of smallest magnitude.
    /// </summary>
    public void Sweep()
    {
        if(!_gameStarted || !Active) return;            
        // The early return on the line above comes before BeginSample, so each BeginSample here is
        // matched by the EndSample at the end.
        SplineCollisionManager.BeginSample(Owner.IsPlayer ? "Sweep Players" : "Sweep Enemies");

        SweepHitFront = false;
        SweepHitLateral = false;
        SweepHit = false;
        HitDistance = 0;
        LateralHitDistance = 0;
        // Infinity makes the first hit always replace these values.
        var frontMinDistance = float.PositiveInfinity;
        var lateralMinDistance = float.PositiveInfinity;
        var cars = RRApplication.Instance.Game.AllCars;
        for (int j = 0; j < cars.Count; j++) {
            if (cars[j] == Owner || !cars[j].SplineCollisionDetector.Active || IgnorePlayerToPlayer(cars[j])) {
                continue;
            }

            // With lateral prediction, a car is skipped when it is behind the owner. Without it, a
            // car is kept only when the owner is behind it. The two tests pass their arguments in
            // opposite order, so the tolerance and the collider-front offsets in ThisIsBehind
            // apply from opposite sides.
            if (SplineCollisionManager.UseLateralPrediction) {
                if (
                    SplineCollisionManager.CollisionExistsInFrame(Owner, cars[j].View.Controller)
                    || ThisIsBehind(cars[j].View.ModelCollidable.LastFrameColliderData, Owner.View.ModelCollidable.LastFrameColliderData)
                    || GetDistanceSpline(Owner.View.ModelCollidable.ColliderData, cars[j].View.ModelCollidable.ColliderData) > _detectionDistance) {
                    continue;
                }
            }
            else {
                if (
                    SplineCollisionManager.CollisionExistsInFrame(Owner, cars[j].View.Controller)
                    || !ThisIsBehind(Owner.View.ModelCollidable.LastFrameColliderData, cars[j].View.ModelCollidable.LastFrameColliderData)
                    || GetDistanceSpline(Owner.View.ModelCollidable.ColliderData, cars[j].View.ModelCollidable.ColliderData) > _detectionDistance) { 
                    continue;
                }
            }

            var hit = PredictionSweep(cars[j].View.ModelCollidable, out var distance, out var lateralDistance, out var hitSide);
            if (hit)
            {
                SplineCollisionManager.RegisterNewCollision(Owner, cars[j].View.Controller, hitSide);
                // Front distance keeps the minimum. The lateral value keeps the smallest magnitude
                // but is stored with its sign.
                if (distance < frontMinDistance) {
                    frontMinDistance = distance;
                }            
                if (Mathf.Abs(lateralDistance) < Mathf.Abs(lateralMinDistance)) {
                    lateralMinDistance = lateralDistance;
                }
            }            
        }
        // Stays PositiveInfinity when no car was hit.
        HitDistance = frontMinDistance;
        LateralHitDistance = lateralMinDistance;
        SplineCollisionManager.EndSample();
    }

    /// <summary>
    /// Tests current collider data for overlap, without prediction. Pairs for which
    /// SplineCollisionManager.CollisionExistsInFrame reports a hit are skipped, so a pair already
    /// registered by Sweep is not registered again here.
    /// </summary>
    public void Update()
    {
        if(!_gameStarted || !Active) return;
        var cars = RRApplication.Instance.Game.AllCars;
        for (int j = 0; j < cars.Count; j++)
        {
            if(cars[j] == Owner || !cars[j].SplineCollisionDetector.Active || IgnorePlayerToPlayer(cars[j])) continue;

            if (SplineCollisionManager.CollisionExistsInFrame(Owner, cars[j].View.Controller) ||
                GetDistanceSpline(Owner.View.ModelCollidable.ColliderData, cars[j].View.ModelCollidable.ColliderData) > _detectionDistance)
                continue;            

            var hit = Overlaps(Owner.View.ModelCollidable.ColliderData, cars[j].View.ModelCollidable.ColliderData, out var hitSide);
            if (hit)
            {
                SplineCollisionManager.RegisterNewCollision(Owner, cars[j].View.Controller, hitSide);
            }
        }
        // Props are checked after all cars and are subject to the same start and Active checks.
        UpdateProps();
    }

    /// <summary>
    /// A prop can carry several ColliderData entries, and each one is tested and registered on its
    /// own.
    /// </summary>
    void UpdateProps() {
        if(!_gameStarted || !Active) return;
        var props = SplineCollisionManager.Instance.PropList;
        for (int i = 0; i < props.Count; i++)
        {
            var prop = props[i];

            // Props that are not in use, or that belong to a different track than the owner, are
            // ignored.
            if(!prop.m_inUse || prop.Track != Owner.Track) continue;

            for (int k = 0; k < prop.m_collider.ColliderData.Length; k++)
            {
                var propColliderData = prop.m_collider.ColliderData[k];

                // Only player cars can hit collectible props; AI cars skip them. Props use the
                // wider detection window.
                if ((!Owner.IsPlayer && prop.m_collider.IsCollectible) || 
                    SplineCollisionManager.CollisionExistsInFrame(Owner, propColliderData) ||
                    GetDistanceSpline(Owner.View.ModelCollidable.ColliderData ,propColliderData) > _propDetectionDistance)
                    continue;

                var hit = OverlapsProp(Owner.View.ModelCollidable.ColliderData, propColliderData, out var hitSide);
                if (hit)
                {
                    SplineCollisionManager.RegisterNewCollision(Owner, propColliderData, hitSide);
                }
            }            
        }
    }

    /// <summary>
    /// Tests only the other car. When the manager's flag is set, every player car is skipped by
    /// every detector, whether the owner is a player or not.
    /// </summary>
    bool IgnorePlayerToPlayer(BaseCar car) {
        return car.IsPlayer && SplineCollisionManager.Instance.IgnorePlayerToPlayerCollision;
    }

    /// <summary>
    /// Builds next-frame collider data for both cars by moving each along the spline by one frame's
    /// movement, and, with lateral prediction, by adding lateral speed to the offset. It then
    /// samples from t = 1 (next frame) back toward t = 0 (last frame) in steps from
    /// GetIncrementBySpeed and tests overlap at each sample. It returns whether any sample
    /// overlapped. When the overlap ends inside the range, it also reports the front distance at
    /// that t and the lateral offset of the last overlapping sample.
    /// </summary>
    private bool PredictionSweep(CarCollidable otherCollidable, out float frontHitDistance, out float lateralHitDistance, out CollisionHitData.HitSide hitSide)
    {
        bool colliding = false;
        frontHitDistance = 0;
        lateralHitDistance = 0;
        // A car already in contact starts with a full frame's movement as front distance; the
        // caller gets this value when every sample overlaps.
        if (_isColliding[otherCollidable.View.Controller.CarCollisionId])
        {
            frontHitDistance = Owner.View.Controller.CurrentSpeed * TimeManager.deltaTime * 0.108f; //this is how many meters we move on one frame
        }
        var thisData = Owner.View.ModelCollidable.ColliderData;
        var otherData = otherCollidable.ColliderData;

        float ownerMovementStep = Owner.View.Controller.CurrentSpeed * TimeManager.deltaTime * 0.108f; //this is how many meters we move on one frame
        float otherMovementStep = otherCollidable.View.Controller.CurrentSpeed * TimeManager.deltaTime * 0.108f; //this is how many meters we move on one frame

        // The future distance is wrapped into the spline length before it is turned into a
        // percent. The reference node percent of the player car picked by the owner's track
        // PlayerId is then subtracted, and the result is written into both next-frame records.
        var thisFuturePercent = PercentageUtils.NormalizeRatio(CurvePosition.PercentForDistance(Mathf.Repeat(thisData.CurrentDistance + ownerMovementStep, _splineLength), _splineLength));
        var playerPercent = thisFuturePercent - RRApplication.Instance.Game.PlayerCars[Owner.View.Track.PlayerId].Sampler.ReferenceNodePercentage;

        var thisPredictedSpeed = Owner.LateralController.CurrentSpeed;
        var otherPredictedSpeed = otherCollidable.View.Controller.LateralController.CurrentSpeed;

        var thisLateralOffset = thisData.LateralOffset;
        var otherLateralOffset = otherData.LateralOffset;
        if (SplineCollisionManager.UseLateralPrediction)
        {
            // Lateral speed is added directly to the offset, treating one frame of lateral
            // movement as equal to the speed value.
            thisLateralOffset = thisData.LateralOffset + thisPredictedSpeed;
            otherLateralOffset = otherData.LateralOffset + otherPredictedSpeed;
        }

        // Only distance, lateral offset and track percent change; angle, box, centre and local
        // position are copied from the current data.
        _thisNextData.SetData(
            thisData.CurrentDistance + ownerMovementStep, 
            thisLateralOffset, 
            thisData.EulerAnglesY, 
            thisData.ColliderCenterX, 
            thisData.ColliderCenterZ, 
            thisData.BoxSizeX, 
            thisData.BoxSizeZ, 
            thisData.Collidable, 
            playerPercent, 
            thisData.LocalPosX, 
            thisData.LocalPosY, 
            thisData.LocalPosZ);

        _otherNextData.SetData(
            otherData.CurrentDistance + otherMovementStep, 
            otherLateralOffset, 
            otherData.EulerAnglesY, 
            otherData.ColliderCenterX, 
            otherData.ColliderCenterZ, 
            otherData.BoxSizeX, 
            otherData.BoxSizeZ, 
            otherData.Collidable,
            playerPercent, 
            otherData.LocalPosX, 
            otherData.LocalPosY, 
            otherData.LocalPosZ);

        hitSide = CollisionHitData.HitSide.None;
        // Example: a movement of 0.3 gives 10 steps per frame and a raw increment of 0.0999,
        // clamped to 0.2, so t takes about 1, 0.8, 0.6, 0.4 and 0.2 (float rounding can add or
        // drop the last one). A stopped car gives a step of 0.999 and only the t = 1 sample.
        var step = GetIncrementBySpeed(ownerMovementStep);
        bool hitThisFrame = false;
        // The first sample is t = 1 and a miss ends the loop, so a hit requires the predicted
        // next-frame positions to overlap. The loop then walks back only while the cars keep
        // overlapping.
        for (var t = 1f; t >= step; t -= step)
        {            
            // A last-frame distance greater than the next one means that car's distance wrapped
            // past the spline end. Both pairs are therefore recentred before lerping, so the lerp
            // does not run through the whole spline.
            if (Owner.View.ModelCollidable.LastFrameColliderData.CurrentDistance > _thisNextData.CurrentDistance || otherCollidable.LastFrameColliderData.CurrentDistance > _otherNextData.CurrentDistance)
            {
                // The car that was further back last frame becomes the reference moved to
                // mid-spline. In the else branch the arguments are swapped for this purpose, so
                // the converted "this" buffers then hold the other car's data.
                if (Owner.View.ModelCollidable.LastFrameColliderData.CurrentDistance < otherCollidable.LastFrameColliderData.CurrentDistance)
                {
                    ConvertAllDataToSplineMiddle(Owner.View.ModelCollidable.LastFrameColliderData, _thisNextData, otherCollidable.LastFrameColliderData, _otherNextData);
                    _thisLerpedData.Lerp(_convertedThisLastFrameData, _convertedThisNextData, t);
                    _otherLerpedData.Lerp(_convertedOtherLastFrameData, _convertedOtherNextData, t);
                }
                else
                {
                    ConvertAllDataToSplineMiddle(otherCollidable.LastFrameColliderData, _otherNextData, Owner.View.ModelCollidable.LastFrameColliderData, _thisNextData);
                    _thisLerpedData.Lerp(_convertedThisLastFrameData, _convertedThisNextData, t);
                    _otherLerpedData.Lerp(_convertedOtherLastFrameData, _convertedOtherNextData, t);
                }
            }
            else
            {
                _thisLerpedData.Lerp(Owner.View.ModelCollidable.LastFrameColliderData, _thisNextData, t);
                _otherLerpedData.Lerp(otherCollidable.LastFrameColliderData, _otherNextData, t);
            }

            // The side is kept only from overlapping samples; a miss leaves the last hit side in
            // place.
            colliding = Overlaps(_thisLerpedData, _otherLerpedData, out var sampleSide, true);
            if (colliding) hitSide = sampleSide;
            hitThisFrame |= colliding;
            if(!colliding)
            {
                if (hitThisFrame)
                {
                    // _lastData still holds the previous sample, which was the last one to
                    // overlap.
                    lateralHitDistance = _lastData.LateralOffset;
                    // Scales one frame's movement by the t of the first gap, so the reported
                    // distance is how far the owner moves before the overlap starts.
                    frontHitDistance = ownerMovementStep * t;
                    SweepHit = true;
                }
                break;
            }
            _lastData.SetData(_thisLerpedData);
        }
        return hitThisFrame;
    }    

    /// <summary>
    /// Copies all four records into the converted buffers and shifts the first car's last-frame
    /// distance to half the spline length. It applies the same shift, with wrapping, to the other
    /// three, so the spacing between them is kept. Example with length 100: this last 95, this next
    /// 103, other last 97 and other next 1 give a shift of -45 and become 50, 58, 52 and 56.
    /// </summary>
    void ConvertAllDataToSplineMiddle(ColliderData thisLastFrameData, ColliderData thisNextData, ColliderData otherLastFrameData, ColliderData otherNextData)
    {
        _convertedThisLastFrameData.SetData(thisLastFrameData);
        _convertedThisNextData.SetData(thisNextData);
        _convertedOtherLastFrameData.SetData(otherLastFrameData);
        _convertedOtherNextData.SetData(otherNextData);
        var distance = ConvertToSplineMiddle(ref _convertedThisLastFrameData.CurrentDistance, ref _convertedThisNextData.CurrentDistance);
        _convertedOtherLastFrameData.CurrentDistance = Mathf.Repeat(_convertedOtherLastFrameData.CurrentDistance + distance, _splineLength);
        _convertedOtherNextData.CurrentDistance = Mathf.Repeat(_convertedOtherNextData.CurrentDistance + distance, _splineLength);
    }

    /// <summary>
    /// Moves thisDistance to mid-spline and shifts otherDistance by the same amount with wrapping;
    /// it returns the shift so the caller can apply it elsewhere.
    /// </summary>
    float ConvertToSplineMiddle(ref float thisDistance, ref float otherDistance)
    {
        var distance = (_halfSplineLength - thisDistance);
        thisDistance = _halfSplineLength;
        otherDistance = Mathf.Repeat(otherDistance + distance, _splineLength);
        return distance;
    }

    /// <summary>
    /// The number of samples grows with movement: the increment is 0.999 divided by the movement
    /// measured in speedStepIncrement units, clamped to between 0.2 and 0.999. At zero speed the
    /// division gives infinity, which the clamp turns into 0.999.
    /// </summary>
    float GetIncrementBySpeed(float speed) {
        float stepsPerFrame = speed / speedStepIncrement;
      
        float rest = 0.999f * (1f / stepsPerFrame);
           
        return Mathf.Clamp(rest, 0.2f, 0.999f);
    }

    /// <summary>
    /// Raises enter or stay for this frame's hits in registration order, stopping at the first
    /// empty slot. It then sends an exit request for each listed car that has no hit this frame;
    /// TriggerCollision ignores the request unless that car was in contact.
    /// </summary>
    public void RunDetectedCollisions()
    {
        for (int i = 0; i < _collisionsThisFrame.Length; i++)
        {   
            if(_collisionsThisFrame[i] == null) break;
            TriggerCollision(_collisionsThisFrame[i], _collisionsThisFrameSide[i]);
        }

        var carListGeneratedId = RRApplication.Instance.Game.CarListGeneratedId;
        for (int i = 0; i < _isColliding.Length; i++) {
           if (!CollisionExistsThisFrame(carListGeneratedId[i])) {
               TriggerCollision(carListGeneratedId[i], CollisionHitData.HitSide.None, true);
           }
        }
    }

    /// <summary>
    /// Exit clears contact and notifies only if the car was in contact. Otherwise a car already in
    /// contact gets stay, and a new contact is marked and gets enter with its side. The exit
    /// collidable is resolved from the current collider data.
    /// </summary>
    public void TriggerCollision(BaseCar otherCar, CollisionHitData.HitSide hitSide, bool exit = false){
        var wasColliding = _isColliding[otherCar.CarCollisionId];

        if (exit) {
            if (wasColliding) {
                _isColliding[otherCar.CarCollisionId] = false;
                onTriggerExit.SafeCall(GetTrackCollidable(Owner.View.ModelCollidable.ColliderData, otherCar.View.ModelCollidable.ColliderData));
            }
        } else {
            var collidable = GetTrackCollidable(Owner.View.ModelCollidable.ColliderData, otherCar.View.ModelCollidable.ColliderData);
            if (wasColliding) {
                onTriggerStay.SafeCall(collidable);
            }
            else {
                _isColliding[otherCar.CarCollisionId] = true;
                onTriggerEnter.SafeCall(collidable, hitSide);
            }
        }
    }

    /// <summary>
    /// Same flow as RunDetectedCollisions for props: enter or stay for this frame's prop hits, then
    /// exit requests for props marked in contact but not hit this frame.
    /// </summary>
    public void RunDetectedPropCollisions()
    {
        for (int i = 0; i < _propCollisionsThisFrame.Count; i++)
        {   
            if(_propCollisionsThisFrame[i] == null) break;
            TriggerCollision(_propCollisionsThisFrame[i], _propCollisionsThisFrameSide[i]);
        }        

        for (int i = 0; i < _isPropColliding.Count; i++)
        {   
            if (!CollisionExistsThisFrame(_isPropColliding[i]))
            {
                TriggerCollision(_isPropColliding[i], CollisionHitData.HitSide.None, true);
            }
        }
    }

    public void TriggerCollision(ColliderData propData, CollisionHitData.HitSide hitSide, bool exit = false)
    {
        // Contains and Remove rely on ColliderData equality, and it identifies a prop across
        // frames.
        var wasColliding = _isPropColliding.Contains(propData);

        if (exit)
        {
            if (wasColliding)
            {
                _isPropColliding.Remove(propData);
                onTriggerExit.SafeCall(propData.PropCollidable);
            }
        }
        else
        {
            if (wasColliding)
            {
                onTriggerStay.SafeCall(propData.PropCollidable);
            }
            else
            {
                _isPropColliding.Add(propData);
                onTriggerEnter.SafeCall(propData.PropCollidable, hitSide);
            }
        }
    }

    /// <summary>
    /// Only the three decision types checked here change a flag; any other value leaves both flags
    /// as they are. The lateral flag also needs lateral prediction to be on.
    /// </summary>
    public void SetPredictionRollbackValues(int collisionType)
    {
        if (collisionType == (int)PhysicsEventHandler.ServerMessageDecisionType.PRED_BACK_LATERAL ||
            collisionType == (int)PhysicsEventHandler.ServerMessageDecisionType.ROAD_BACK_LATERAL)
        {
            SweepHitLateral = SweepHit && SplineCollisionManager.UseLateralPrediction;
        }
        else if (collisionType == (int)PhysicsEventHandler.ServerMessageDecisionType.PRED_BACK_COLLISION)
        {
            SweepHitFront = SweepHit;
        }
    }

    /// <summary>
    /// Moves thisData to mid-spline, shifts otherData by the same amount with wrapping, and returns
    /// the absolute gap, which never exceeds half the spline length. Example with length 100: this
    /// at 98 and other at 2 give a shift of -48, other becomes 54, and the result is 4 rather than
    /// 96.
    /// </summary>
    private float GetDistanceSpline(ColliderData thisData, ColliderData otherData)
    {
        var distance = (_halfSplineLength - thisData.CurrentDistance);
        var thisDistance = _halfSplineLength;
        var otherDistance = Mathf.Repeat(otherData.CurrentDistance + distance, _splineLength);

        return Mathf.Abs(otherDistance - thisDistance);
    }

    /// <summary>
    /// Recentres so that this car's front edge (collider centre, local z and half its box length,
    /// scaled) sits at mid-spline. It offsets the other car by its own centre and local z minus
    /// half of this car's box length. It returns true when the other point is no more than the
    /// tolerance behind that front edge.
    /// </summary>
    private bool ThisIsBehind(ColliderData thisData, ColliderData otherData)
    {
        var distance = (_halfSplineLength - (thisData.CurrentDistance + (thisData.ColliderCenterZ + thisData.LocalPosZ + thisData.BoxSizeZ * 0.5f) * 0.108f));
        var thisDistance = _halfSplineLength;
        var otherDistance = Mathf.Repeat(otherData.CurrentDistance + distance + ((otherData.ColliderCenterZ - thisData.BoxSizeZ * 0.5f + otherData.LocalPosZ) * 0.108f), _splineLength);
        var delta = 0.035f;
        return otherDistance - thisDistance > -delta;
    }

    /// <summary>
    /// An AI owner touched by a player car gets the player's ModelCollidable. Any other pair gets
    /// the other car's TrackCollidables entry for the owner's track PlayerId.
    /// </summary>
    private Collidable GetTrackCollidable(ColliderData thisData, ColliderData otherData)
    {
        var playerId = thisData.Collidable.View.Track.PlayerId;

        if (!thisData.Collidable.View.Controller.IsPlayer
            && otherData.Collidable.View.Controller.IsPlayer)
        {
            return otherData.Collidable.View.Controller.View.ModelCollidable;
        }

        return otherData.Collidable.View.Controller.TrackCollidables[playerId];
    }

    /// <summary>
    /// Recentres both cars along the spline as GetDistanceSpline does, scales distance by 10 and
    /// adds collider centre and local z to get the Z position, and uses WorldPositionX for X. It
    /// then tests two yaw-rotated boxes in the XZ plane. The side is Left when the other centre has
    /// a smaller X, otherwise Right, so equal X counts as Right and Front or Back never result.
    /// </summary>
    private bool Overlaps(ColliderData thisData, ColliderData otherData, out CollisionHitData.HitSide hitSide, bool checkDirection = false, bool boxDebug = false)
    {
        var distance = (_halfSplineLength - thisData.CurrentDistance);
        var thisDistance = _halfSplineLength * 10 + thisData.ColliderCenterZ + thisData.LocalPosZ;
        var otherDistance = Mathf.Repeat(otherData.CurrentDistance + distance, _splineLength) * 10 + otherData.ColliderCenterZ + otherData.LocalPosZ;


        var thisCenter = new Vector3(thisData.WorldPositionX, 0, thisDistance);
        var thisSize = new Vector3(thisData.BoxSizeX, 0, thisData.BoxSizeZ);

        var otherCenter = new Vector3(otherData.WorldPositionX, 0, otherDistance);
        var otherSize = new Vector3(otherData.BoxSizeX, 0, otherData.BoxSizeZ);

        var thisObb = new Obb {Center = thisCenter, Size = thisSize, Rotation = thisData.EulerAnglesY};
        var otherObb = new Obb {Center = otherCenter, Size = otherSize, Rotation = otherData.EulerAnglesY};
        hitSide = CollisionHitData.HitSide.None;
        bool hit = CollisionUtils.OverlapsXZ(thisObb, otherObb);
        if (hit) hitSide = otherObb.Center.x - thisObb.Center.x < 0 ? CollisionHitData.HitSide.Left : CollisionHitData.HitSide.Right;

        return hit;
    }

    /// <summary>
    /// Dispatches on the prop's collider type; any other type reports no hit with side None.
    /// </summary>
    private bool OverlapsProp(ColliderData thisData, ColliderData otherData, out CollisionHitData.HitSide hitSide)
    {
        hitSide = CollisionHitData.HitSide.None;

        switch (otherData.CollType)
        {
            case ColliderData.ColliderType.Box:
                return OverlapsBox(thisData, otherData, out hitSide);
            case ColliderData.ColliderType.Sphere:
                return OverlapsSphere(thisData, otherData, out hitSide);
            case ColliderData.ColliderType.Capsule:
                return OverlapsCapsule(thisData, otherData, out hitSide);
        }

        return false;
    }

    #region CheckersBasedOnTypes

    /// <summary>
    /// Unlike Overlaps, the prop's collider centre is first rotated by the prop's yaw and then
    /// added to its position, and the prop's local z is not used.
    /// </summary>
    private bool OverlapsBox(ColliderData thisData, ColliderData otherData, out CollisionHitData.HitSide hitSide)
    {
        var distance = (_halfSplineLength - thisData.CurrentDistance);

        var thisDistance = _halfSplineLength * 10 + thisData.ColliderCenterZ + thisData.LocalPosZ;

        var angle = otherData.EulerAnglesY;
        var v = new Vector3(otherData.ColliderCenterX, 0, otherData.ColliderCenterZ);
        var rot = Quaternion.AngleAxis(angle, Vector3.up);
        var rotatedCenter = rot * v;
        var otherDistance = Mathf.Repeat(otherData.CurrentDistance + distance, _splineLength) * 10 + rotatedCenter.z;

        var thisCenter = new Vector3(thisData.WorldPositionX, 0, thisDistance);
        var thisSize = new Vector3(thisData.BoxSizeX, 0, thisData.BoxSizeZ);

        var otherCenter = new Vector3(otherData.WorldPositionX + rotatedCenter.x, 0, otherDistance);
        var otherSize = new Vector3(otherData.BoxSizeX, 0, otherData.BoxSizeZ);

        var thisObb = new Obb {Center = thisCenter, Size = thisSize, Rotation = thisData.EulerAnglesY};
        var otherObb = new Obb {Center = otherCenter, Size = otherSize, Rotation = otherData.EulerAnglesY};
        hitSide = CollisionHitData.HitSide.None;
        bool hit = CollisionUtils.OverlapsXZ(thisObb, otherObb);
        if (hit) hitSide = otherObb.Center.x - thisObb.Center.x < 0 ? CollisionHitData.HitSide.Left : CollisionHitData.HitSide.Right;

        return hit;
    }

    /// <summary>
    /// The prop is a circle in the XZ plane with ColliderRadius, positioned like the box case.
    /// </summary>
    private bool OverlapsSphere(ColliderData thisData, ColliderData otherData, out CollisionHitData.HitSide hitSide)
    {
        var distance = (_halfSplineLength - thisData.CurrentDistance);

        var thisDistance = _halfSplineLength * 10 + thisData.ColliderCenterZ + thisData.LocalPosZ;

        var angle = otherData.EulerAnglesY;
        var v = new Vector3(otherData.ColliderCenterX, 0, otherData.ColliderCenterZ);
        var rot = Quaternion.AngleAxis(angle, Vector3.up);
        var rotatedCenter = rot * v;
        var otherDistance = Mathf.Repeat(otherData.CurrentDistance + distance, _splineLength) * 10 + rotatedCenter.z;

        var thisCenter = new Vector3(thisData.WorldPositionX, 0, thisDistance);
        var thisSize = new Vector3(thisData.BoxSizeX, 0, thisData.BoxSizeZ);

        var otherCenter = new Vector3(otherData.WorldPositionX + rotatedCenter.x, 0, otherDistance);

        var thisObb = new Obb {Center = thisCenter, Size = thisSize, Rotation = thisData.EulerAnglesY};
        var sphere = new Circle {Center = otherCenter, Radius = otherData.ColliderRadius};
        hitSide = CollisionHitData.HitSide.None;
        bool hit = CollisionUtils.OverlapsXZ(thisObb, sphere);
        if (hit) hitSide = sphere.Center.x - thisObb.Center.x < 0 ? CollisionHitData.HitSide.Left : CollisionHitData.HitSide.Right;
        return hit;
    }

    /// <summary>
    /// Both capsule end centres are rotated by the same prop yaw and placed along the recentred
    /// spline distance; the capsule's radius is ColliderRadius.
    /// </summary>
    private bool OverlapsCapsule(ColliderData thisData, ColliderData otherData, out CollisionHitData.HitSide hitSide)
    {
        var distance = (_halfSplineLength - thisData.CurrentDistance);

        var thisDistance = _halfSplineLength * 10 + thisData.ColliderCenterZ + thisData.LocalPosZ;

        var angle = otherData.EulerAnglesY;
        var v1 = new Vector3(otherData.CapsuleCenterAX, 0, otherData.CapsuleCenterAZ);
        var rot1 = Quaternion.AngleAxis(angle, Vector3.up);
        var rotatedCenter1 = rot1 * v1;

        var v2 = new Vector3(otherData.CapsuleCenterBX, 0, otherData.CapsuleCenterBZ);
        var rot2 = Quaternion.AngleAxis(angle, Vector3.up);
        var rotatedCenter2 = rot2 * v2;

        var otherA = Mathf.Repeat(otherData.CurrentDistance + distance, _splineLength) * 10 + rotatedCenter1.z;
        var otherB = Mathf.Repeat(otherData.CurrentDistance + distance, _splineLength) * 10 + rotatedCenter2.z;


        var thisCenter = new Vector3(thisData.WorldPositionX, 0, thisDistance);
        var thisSize = new Vector3(thisData.BoxSizeX, 0, thisData.BoxSizeZ);

        var aCenter = new Vector3(otherData.WorldPositionX + rotatedCenter1.x, 0, otherA);
        var bCenter = new Vector3(otherData.WorldPositionX + rotatedCenter2.x, 0, otherB);

        var thisObb = new Obb {Center = thisCenter, Size = thisSize, Rotation = thisData.EulerAnglesY};
        var capsule = new Capsule {CenterA = aCenter, CenterB = bCenter, Radius = otherData.ColliderRadius};
        hitSide = CollisionHitData.HitSide.None;

        var hit = CollisionUtils.OverlapsXZ(thisObb, capsule);
        if (hit) hitSide = capsule.Center.x - thisObb.Center.x < 0 ? CollisionHitData.HitSide.Left : CollisionHitData.HitSide.Right;
        return hit;
    }

    #endregion

    /// <summary>
    /// Draws collider boxes in track-relative coordinates, measured from the owner's track start
    /// percent times the evaluator's length. It draws only when boxDebug is set and the owner's car
    /// transform has the exact name checked here. For another player car, the box goes to that
    /// car's remote view matching the owner's PlayerId; for an enemy, to its EnemyView.
    /// </summary>
    private void DebugBox(ColliderData thisData, ColliderData otherData, bool boxDebug)
    {
        var thisCenter = new Vector3(thisData.LateralOffset, 0,
            (thisData.CurrentDistance - thisData.TrackStartPercent * thisData.Collidable.View.Controller.Evaluator.m_aproxLen) * 10 +
            thisData.ColliderCenterZ + thisData.Collidable.transform.localPosition.z);
        var thisSize = new Vector3(thisData.BoxSizeX, 3, thisData.BoxSizeZ);

        if (thisData.Collidable.View.Controller.IsPlayer
            && thisData.Collidable.View.CarTransform.name == "PlayerCar (Player 1)" && boxDebug)
        {
            var playerView = (PlayerCarTrackView) thisData.Collidable.View;
            playerView.UpdateBoxDebug(thisCenter, Quaternion.Euler(0, thisData.EulerAnglesY, 0), thisSize);
        }

        if (thisData.Collidable.View.Controller.IsPlayer
            && thisData.Collidable.View.CarTransform.name == "PlayerCar (Player 1)" && boxDebug)
        {
            var otherSize = new Vector3(otherData.BoxSizeX, 3, otherData.BoxSizeZ);
            var otherCenter = new Vector3(otherData.LateralOffset, 0,
                (otherData.CurrentDistance - thisData.TrackStartPercent * otherData.Collidable.View.Controller.Evaluator.m_aproxLen) * 10 +
                otherData.ColliderCenterZ + otherData.Collidable.transform.localPosition.z);


            if (otherData.Collidable.View.Controller is PlayerCar car)
            {
                var avatarView = ((PlayerCar) otherData.Collidable.View.Controller).RemoteViews.FirstOrDefault(
                    view => view.Track.PlayerId == ((PlayerCar) thisData.Collidable.View.Controller).PlayerId);

                if (avatarView != null && otherData.Collidable.View.Controller.IsPlayer)
                    avatarView.UpdateBoxDebug(otherCenter, Quaternion.Euler(0, otherData.EulerAnglesY, 0),
                        otherSize);
                
                return;
            }

            if (otherData.Collidable.View.Controller is EnemyCar enemy)
                enemy.EnemyView.UpdateBoxDebug(otherCenter, Quaternion.Euler(0, otherData.EulerAnglesY, 0),
                    otherSize);
        }
    }
}

/// <summary>
/// Immutable record of one hit: the owner, the car it hit and the side from the owner's point of
/// view.
/// </summary>
public struct CollisionHitData
{
    public enum HitSide
    {
        /// <summary>
        /// None is -1, so it is not a valid index into anything sized by the other four values.
        /// </summary>
        None = -1,
        Left = 0,
        Right = 1,
        Front = 2,
        Back = 3
    }

    public readonly BaseCar Owner;
    public readonly BaseCar CarHit;
    public readonly HitSide OwnerHitSide;

    public CollisionHitData(BaseCar owner, BaseCar carHit, HitSide ownerHitSide)
    {
        Owner = owner;
        CarHit = carHit;
        OwnerHitSide = ownerHitSide;
    }
}
