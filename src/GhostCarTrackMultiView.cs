/*
 * Presents several GhostCarTrackView instances as one car view. One view is the master: size,
 * transform, position, nitro-state and track queries are answered by it alone, while appearance
 * commands (model, lights, nitro, particles, turning, late-update actions) are sent to every view.
 * Track-specific events (Vanished, Appeared, SetPositionInfo) reach only views whose Track equals
 * the given track, so each view follows its own track. The constructor copies the sequence and
 * makes index 0 the master, so an empty sequence throws from the list indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GhostCarTrackMultiView : INonPlayerCarTrackView, ICarTrackView {
    /// <summary>
    /// The field is readonly, but the list it holds can still be changed; AnimController is built
    /// from it once.
    /// </summary>
    public readonly List<GhostCarTrackView> Views;
    private ICarAnimationController _animController;

    public GhostCarTrackMultiView(IEnumerable<GhostCarTrackView> views) {
        Views = new List<GhostCarTrackView>(views);
        SetMasterView(0);
    }

    public GhostCarTrackView MasterView { get; private set; }

    public ICarAnimationController AnimController {
        get {
            // Created on first access and reused afterwards, wrapping the AnimController of each
            // view.
            return _animController ?? (_animController = new MultiCarAnimationController(Views.Select(view => view.AnimController)));
        }
    }

    public void SetMasterView(int index) {
        SetMasterView(Views[index]);
    }
    
    /// <summary>
    /// Clears the flag on the old master before setting it on the new one, so only one view held by
    /// this wrapper carries it. Passing the current master returns early.
    /// </summary>
    public void SetMasterView(GhostCarTrackView view) {
        if (MasterView == view) {
            return;
        }

        if (MasterView != null) {
            MasterView.IsMasterView = false;
        }
        MasterView = view;
        view.IsMasterView = true;
    }

    public string CarName {
        get { return MasterView.CarName; }
    }

    public string CarModelId {
        get { return MasterView.CarModelId; }
    }

    public bool Visible {
        get { return MasterView.Visible; }
    }

    public float Width {
        get { return MasterView.Width; }
    }

    public float Length {
        get { return MasterView.Length; }
    }

    public Bounds Bounds {
        get { return MasterView.Bounds; }
    }

    public BaseCar Controller {
        get { return MasterView.Controller; }
        set {
            // Each view receives the same controller value.
            foreach (ICarTrackView view in Views) {
                view.Controller = value;
            }
        }
    }

    public float LateralOffset {
        get { return Controller.LateralOffset; }
        set {
            Controller.ForceLateralOffset(value);
        }
    }

    #region Proxy methods

    public Transform CarTransform {
        get { return MasterView.CarTransform; }
    }

    public CarCollidable ModelCollidable {
        get { return MasterView.ModelCollidable; }
    }

    public Vector3 LastFramePosition {
        get { return MasterView.LastFramePosition; }
    }

    public TireBoundsListener TireListener {
        get { return MasterView.TireListener; }
    }

    public void InitializeModel(GameObject p_modelPrefab) {
        foreach (GhostCarTrackView view in Views) {
            view.InitializeModel(p_modelPrefab);
        }
    }

    /// <summary>
    /// Only the master view receives the lateral impact; the other views are left unchanged.
    /// </summary>
    public void ApplyLateralImpact(float p_force, float p_sign) {
        MasterView.ApplyLateralImpact(p_force, p_sign);
    }

    public void SetTurningDirection(float p_direction) {
        foreach (GhostCarTrackView view in Views) {
            view.SetTurningDirection(p_direction);
        }
    }

    public void SetBrakeLightOn(bool p_on) {
        foreach (GhostCarTrackView view in Views) {
            view.SetBrakeLightOn(p_on);
        }
    }

    public void SetNitroOn(bool p_on) {
        foreach (GhostCarTrackView view in Views) {
            view.SetNitroOn(p_on);
        }
    }

    public bool GetNitroOn() {
        return MasterView.GetNitroOn();
    }

    public void PlayNitroSmoke() {
        foreach (GhostCarTrackView view in Views) {
            view.PlayNitroSmoke();
        }
    }

    public void PlayStartBoosting(bool p_on, float duration) {
        foreach (GhostCarTrackView view in Views) {
            view.PlayStartBoosting(p_on, duration);
        }
    }

    public TrackManager Track {
        get { return MasterView.Track; }
    }

    /// <summary>
    /// Views on other tracks are not notified and keep their current visibility.
    /// </summary>
    public void Vanished(TrackManager track) {
        foreach (GhostCarTrackView view in Views) {
            if (view.Track == track) {
                view.Vanished(track);
            }
        }
    }

    public void Appeared(TrackManager track) {
        foreach (GhostCarTrackView view in Views) {
            if (view.Track == track) {
                view.Appeared(track);
            }
        }
    }

    /// <summary>
    /// Only views on the matching track get the new offset, so a view on another track keeps its
    /// old position.
    /// </summary>
    public void SetPositionInfo(TrackManager track, float percent, float viewDistance, float carPercent) {
        foreach (GhostCarTrackView view in Views) {
            if (view.Track == track) {
                view.SetPositionInfo(track, percent, viewDistance, carPercent);
            }
        }
    }

    /// <summary>
    /// The same action is queued on every view, so it runs once per view during each view's late
    /// update.
    /// </summary>
    public void StoreActionForLateUpdate(Action action) {
        foreach (GhostCarTrackView view in Views) {
            view.StoreActionForLateUpdate(action);
        }
    }

    /// <summary>
    /// True if any view is in sight, unlike the other queries, which check only the master.
    /// </summary>
    public bool IsInSight {
        get { return Views.Any(view => view.IsInSight); }
    }

    public float DistanceToPlayer {
        get { return MasterView.DistanceToPlayer; }
    }

    /// <summary>
    /// Disables the component on each view; the master view is unchanged, so queries still read it.
    /// </summary>
    public void DisableView() {
        foreach (GhostCarTrackView view in Views) {
            view.enabled = false;
        }
    }

    public void SpawnParticle(GameObject particle, Vector3 relativePosition) {
        foreach (GhostCarTrackView view in Views) {
            view.SpawnParticle(particle, relativePosition);
        }
    }

    public float WidthActual {
        get { return MasterView.WidthActual; }
    }

    #endregion
}
