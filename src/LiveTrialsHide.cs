/*
 * Hides LiveTrialButton at start and toggles it when both bumpers and both triggers are held
 * together. _changed blocks another toggle until CanChangeAgain clears it 0.5 s later, so holding
 * the buttons does not flip the button every frame.
 */
using System.Collections;
using InControl;
using UnityEngine;

public class LiveTrialsHide : MonoBehaviour
{
    public GameObject LiveTrialButton;

    public bool _changed = false;
    void Start ()
    {
        LiveTrialButton.SetActive(false);
    }

	void Update ()
    {
        if (InputHandler.Instance.ActiveDevice.LeftBumper.IsPressed && InputHandler.Instance.ActiveDevice.RightBumper.IsPressed && InputHandler.Instance.ActiveDevice.LeftTrigger.IsPressed && InputHandler.Instance.ActiveDevice.RightTrigger && !_changed)
        {
            LiveTrialButton.SetActive(!LiveTrialButton.activeSelf);
            _changed = true;
            StartCoroutine(CanChangeAgain());
        }
	}

    IEnumerator CanChangeAgain()
    {
        yield return new WaitForSeconds(0.5f);
        _changed = false;
    }
}
