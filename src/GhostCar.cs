using UnityEngine;
using Branevia.HorizonChase.Replay;

/// <summary>
/// A data structure used to store the game state for a certain car.
/// </summary>
public abstract class GhostCar
{
    protected float m_currentSpeed;
    protected bool m_isActive;

    public int CarCollisionId { get; protected set; }

    /// <summary>
    /// View, GhostController and SplineCollisionDetector are virtual so subclasses can redirect
    /// them.
    /// </summary>
    protected ICarTrackView m_trackView;

    /// <summary>
    /// Needs View set; otherwise reading Track throws.
    /// </summary>
    public TrackManager Track
    {
        get { return View.Track; }
    }
    public virtual SplineCollisionDetector SplineCollisionDetector { get; set; }
    public virtual ICarTrackView View { get; set; }
    public virtual GhostCar GhostController { get; set; }

    public abstract float CurrentSpeed { get; }
    public abstract float LateralOffset { get; }
    public abstract float GetSlopeDifference();
    public abstract void ForceLateralOffset(float p_offset);

}
