/*
 * Presents several EnemyCarTrackView instances of one enemy car as a single view. One view is the
 * master: queries read from it, while most commands are sent to every view. Vanished, Appeared and
 * SetPositionInfo reach only views whose Track matches the given track. The constructor makes the
 * first view master, so the list must not be empty.
 */
using System.Linq;
using UnityEngine.Rendering;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Jobs;
using System.Collections;
using Branevia.HorizonChase.Jobs;
using Branevia.HorizonChase.Manager;

public class EnemyCarTrackMultiView : IEnemyCarTrackView
{
    /// <summary>
    /// Copied from the constructor argument, so later changes to the source collection don't reach
    /// this list.
    /// </summary>
    public readonly List<EnemyCarTrackView> Views;
    private ICarAnimationController _animController;

    /// <summary>
    /// An empty sequence makes SetMasterView(0) index past the end and throw.
    /// </summary>
    public EnemyCarTrackMultiView(IEnumerable<EnemyCarTrackView> views)
    {
        Views = new List<EnemyCarTrackView>(views);
        SetMasterView(0);
    }

    public EnemyCarTrackView MasterView
    {
        get;
        private set;
    }
    public ICarAnimationController AnimController
    {
        get
        {
            // Built on first access and cached, combining the views' animation controllers.
            return _animController ?? (_animController = new MultiCarAnimationController(Views.Select(view => view.AnimController)));
        }
    }

    public void SetMasterView(int index)
    {
        SetMasterView(Views[index]);
    }

    /// <summary>
    /// Clears the flag on the previous master so that one view at most has IsMasterView set;
    /// passing the current master changes nothing.
    /// </summary>
    public void SetMasterView(EnemyCarTrackView view)
    {
        if (MasterView == view)
        {
            return;
        }
        if (MasterView != null)
        {
            MasterView.IsMasterView = false;
        }
        MasterView = view;
        view.IsMasterView = true;
    }

    //
    // Delegation
    //

    #region Delegation

    #region INonPlayerCarTrackView

    public string CarName { get { return MasterView.CarName; } }

    public bool Visible { get { return MasterView.Visible; } }

    public float Width { get { return MasterView.Width; } }

    public float Length { get { return MasterView.Length; } }

    public Bounds Bounds { get { return MasterView.Bounds; } }

    public BaseCar Controller
    {
        get
        {
            return MasterView.Controller;
        }
        set
        {
            // Every view gets the same controller, so queries that go through the master's
            // controller hold for all of them.
            foreach (var view in Views)
            {
                view.Controller = value;
            }
        }
    }

    public float LateralOffset
    {
        get
        {
            return Controller.LateralOffset;
        }
        set
        {
            Controller.ForceLateralOffset(value);
        }
    }

    public Transform CarTransform { get { return MasterView.CarTransform; } }

    public CarCollidable ModelCollidable { get { return MasterView.ModelCollidable; } }

    public Transform ModelTransform { get { return MasterView.ModelTransform; } }

    public Vector3 LastFramePosition { get { return MasterView.LastFramePosition; } }

    public TireBoundsListener TireListener { get { return MasterView.TireListener; } }

    public void InitializeModel(GameObject p_modelPrefab)
    {
        foreach (var view in Views)
        {
            view.InitializeModel(p_modelPrefab);
        }
    }

    public void ApplyLateralImpact(float p_force, float p_sign)
    {
        MasterView.ApplyLateralImpact(p_force, p_sign);
    }

    public void SetTurningDirection(float p_direction)
    {
        foreach (var view in Views)
        {
            view.SetTurningDirection(p_direction);
        }
    }

    /// <summary>
    /// Last value sent to the views; it starts false, so an early call with false is not forwarded.
    /// </summary>
    bool _brakeLightIsOn;

    public void SetBrakeLightOn(bool p_on)
    {
        // Forwards only changes, so the views' own paused check is only reached when the state
        // actually flips.
        if (p_on == _brakeLightIsOn)
        {
            return;
        }
        _brakeLightIsOn = p_on;

        foreach (var view in Views)
        {
            view.SetBrakeLightOn(p_on);
        }
    }

    public void SetNitroOn(bool p_on)
    {
        foreach (var view in Views)
        {
            view.SetNitroOn(p_on);
        }
    }

    public bool GetNitroOn()
    {
        return MasterView.GetNitroOn();
    }

    public void PlayNitroSmoke()
    {
        foreach (var view in Views)
        {
            view.PlayNitroSmoke();
        }
    }

    public void PlayStartBoosting(bool p_on, float duration)
    {
        foreach (var view in Views)
        {
            view.PlayStartBoosting(p_on, duration);
        }
    }

    public TrackManager Track { get { return MasterView.Track; } }

    /// <summary>
    /// Views on other tracks keep their state; the car's view on each track is switched on its own.
    /// </summary>
    public void Vanished(TrackManager track)
    {
        foreach (var view in Views)
        {
            if (view.Track == track)
            {
                view.Vanished(track);
            }
        }
    }

    public void Appeared(TrackManager track)
    {
        foreach (var view in Views)
        {
            if (view.Track == track)
            {
                view.Appeared(track);
            }
        }
    }

    public void SetPositionInfo(TrackManager track, float percent, float viewDistance, float carPercent)
    {
        foreach (var view in Views)
        {
            if (view.Track == track)
            {
                view.SetPositionInfo(track, percent, viewDistance, carPercent);
            }
        }
    }

    #endregion

    #region IEnemyCarTrackView

    public EnemyDriver Driver { get { return MasterView.Driver; } }

    /// <summary>
    /// Unlike the other queries, which read the master only, this is true if any view is in sight.
    /// </summary>
    public bool IsInSight
    {
        get
        {
            for (int i = 0; i < Views.Count; i++)
            {
                if (Views[i].IsInSight) return true;
            }
            return false;
        }
    }

    public float DistanceToPlayer { get { return MasterView.DistanceToPlayer; } }

    /// <summary>
    /// Each view runs its own delayed activation.
    /// </summary>
    public void ActivateCollisionsAfterDelay()
    {
        foreach (var view in Views)
        {
            view.ActivateCollisionsAfterDelay();
        }
    }
	
    public void StoreActionForLateUpdate(Action action)
    {
        // The same action is stored in every view, so it runs once per view.
        foreach (var view in Views)
        {
            view.StoreActionForLateUpdate(action);
        }
    }
	
	public string CarModelId { get { return MasterView.CarModelId; } }
	
    #region IGenericCarTrackView
	
    public void DisableView()
	{
		// Sets enabled directly on each view component rather than calling their DisableView.
		foreach (var view in Views)
		{
			view.enabled = false;
		}
	}
	
    public void SpawnParticle(GameObject particle, Vector3 relativePosition)
    {
        foreach (var view in Views)
        {
            view.SpawnParticle(particle, relativePosition);
        }
    }
    public void JustCollided()
    {
        foreach (var view in Views)
        {
            view.JustCollided();
        }
    }

    public float WidthActual { get { return MasterView.WidthActual; } }

    public Quaternion LastLocalTrackOrientation { get { return MasterView.LastLocalTrackOrientation; } }

    public void UpdateBoxDebug(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        foreach (var view in Views)
        {
            view.UpdateBoxDebug(position, rotation, scale);
        }
    }
    #endregion

    #endregion

    #region ICarTrackView

    /// <summary>
    /// Every view gets the same color index, so all copies of the car look alike.
    /// </summary>
    public void SetColor(int colorIndex)
    {
        foreach (var view in Views)
        {
            view.SetColor(colorIndex);
        }
    }

    #endregion

    #endregion
}
