using UnityEngine;

/// <summary>
/// Sits on a tire of a car view and tells whether that tire is on the curb or off the road. The
/// tire's side offset is its wheel's x in the car, added to the car's lateral offset and compared
/// with the track's curb bounds at the car.
/// </summary>
public class TireBoundsNotifier : MonoBehaviour
{
    /// <summary>
    /// The car view the tire belongs to, set by its TireBoundsListener.
    /// </summary>
    internal ICarTrackView View;

    public bool IsAtCurb { get; private set; }
    public bool IsAtDirt { get; private set; }

    private void Update()
    {
        if (View == null || View.Controller == null || View.Track == null)
            return;

        Vector2 bounds = View.Track.GetCurbBounds();
        float offset = Mathf.Abs(View.Controller.LateralOffset + transform.parent.localPosition.x);
        IsAtDirt = offset > bounds.y;
        IsAtCurb = !IsAtDirt && offset > bounds.x;
    }
}
