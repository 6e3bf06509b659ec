/*
 * Presents one player car view that wraps a main view and any number of remote views behind the
 * same interface. Reads, controller access, model setup and impacts go to the main view only.
 * Visual and state changes such as turning, brake lights, nitro, particles and intangibility are
 * sent to every view. The view list is filled once in the constructor, main view first, so views
 * added to the passed list later are not included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branevia.HorizonChase.Manager;
using UnityEngine;
using UnityEngine.Jobs;

public class PlayerCarTrackMultiView : IPlayerCarTrackView, ICarTrackView
{
    public readonly IPlayerCarTrackView MainView;
    private readonly List<IPlayerCarTrackView> _allViews;

    public PlayerCarTrackMultiView(IPlayerCarTrackView mainView, List<AnotherPlayerCarTrackView> remoteViews)
    {
        MainView = mainView;
        _allViews = new List<IPlayerCarTrackView> { MainView };
        // The items are copied into a new list, so the caller's list can change afterward without
        // affecting this wrapper.
        foreach(var view in remoteViews)
            _allViews.Add(view);
    }

    private ICarAnimationController _animController;
    public ICarAnimationController AnimController
    {
        get
        {
            // Built once on first access. Select is deferred, so each view's AnimController is
            // read whenever the wrapper enumerates the sequence.
            return _animController ?? (_animController
                                          = new MultiCarAnimationController(_allViews.Select(view => view.AnimController)));
        }
    }
    public string CarName { get { return MainView.CarName; } }
    public bool Visible { get { return MainView.Visible; } }
    public float Width { get { return MainView.Width; } }
    public float Length { get { return MainView.Length; } }
    public Bounds Bounds { get { return MainView.Bounds; } }
    private PlayerCar _playerCar { get { return Controller as PlayerCar; } }
    public BaseCar Controller { get { return MainView.Controller; } set { MainView.Controller = value; } }
    /// <summary>
    /// Lateral offset goes through the main view's controller, since Controller forwards to
    /// MainView.
    /// </summary>
    public float LateralOffset { get { return Controller.LateralOffset; } set { Controller.ForceLateralOffset(value); } }
    public Transform CarTransform { get { return MainView.CarTransform; } }
    public Transform ModelTransform { get { return MainView.ModelTransform; } }
    public CarCollidable ModelCollidable { get { return MainView.ModelCollidable; } }
    public Vector3 LastFramePosition { get { return MainView.LastFramePosition; } }
    public TireBoundsListener TireListener { get { return MainView.TireListener; } }

    public void InitializeModel(GameObject p_modelPrefab)
    {
        // Only the main view gets a model here; remote views are not initialised by this call.
        MainView.InitializeModel(p_modelPrefab);
    }

    public void ApplyLateralImpact(float p_force, float p_sign)
    {
        MainView.ApplyLateralImpact(p_force, p_sign);
    }

    public void SetTurningDirection(float p_direction)
    {
        foreach (var view in _allViews)
        {
            view.SetTurningDirection(p_direction);
        }
    }

    public void SetBrakeLightOn(bool p_on)
    {
        foreach (var view in _allViews)
        {
            view.SetBrakeLightOn(p_on);
        }
    }

    public void SetNitroOn(bool p_on)
    {
        foreach (var view in _allViews)
        {
            view.SetNitroOn(p_on);
        }
    }

    public bool GetNitroOn()
    {
        return MainView.GetNitroOn();
    }

    public void PlayNitroSmoke()
    {
        foreach (var view in _allViews)
        {
            view.PlayNitroSmoke();
        }
    }

    public void PlayStartBoosting(bool p_on, float duration)
    {
        foreach (var view in _allViews)
        {
            view.PlayStartBoosting(p_on, duration);
        }
    }

    public TrackManager Track { get { return MainView.Track; } }
    /// <summary>
    /// The same delegate is queued on every view, not only the main one.
    /// </summary>
    public void StoreActionForLateUpdate(Action action)
    {
        foreach (var view in _allViews)
        {
            view.StoreActionForLateUpdate(action);
        }
    }

    public void DisableView()
    {
        // Each view that is a MonoBehaviour is disabled directly rather than through its own
        // DisableView; views that are not MonoBehaviours are left unchanged.
        foreach (var view in _allViews)
        {
            var viewMono = view as MonoBehaviour;
            if (viewMono != null)
            {
                viewMono.enabled = false;
            }
        }
    }

    public void DisableColliders()
    {
        foreach (var view in _allViews)
        {
            view.DisableColliders();
        }
    }

    public void SetVerticalOffset(float verticalOffset)
    {
        foreach (var view in _allViews)
        {
            view.SetVerticalOffset(verticalOffset);
        }
    }

    public GameObject MainViewObject { get { return MainView.MainViewObject; } }
    public string CarModelId { get { return MainView.CarModelId; } }
    public PlayerCarSound Sounds { get { return MainView.Sounds; } }

    public void TurnIntangible()
    {
        foreach(var view in _allViews)
        {
            view.TurnIntangible();
        }
    }

    public void SpawnParticle(GameObject particle, Vector3 relativePosition)
    {
        foreach (var view in _allViews)
        {
            view.SpawnParticle(particle, relativePosition);
        }
    }
    public float WidthActual { get { return MainView.WidthActual; } }
}
