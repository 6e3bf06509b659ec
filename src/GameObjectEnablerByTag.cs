/*
 * Mirrors this component's enabled state onto the object found with tagName: enabling activates it
 * and disabling deactivates it. The lookup is cached once it succeeds and retried on each toggle
 * while nothing is found. FindGameObjectWithTag only finds active objects.
 */
using UnityEngine;

public class GameObjectEnablerByTag : MonoBehaviour
{
    public string tagName;
    private GameObject taggedObject;

    private void OnEnable()
    {
        if (taggedObject == null)
        {
            taggedObject = GameObject.FindGameObjectWithTag(tagName);
        }

        if (taggedObject != null)
        {
            taggedObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (taggedObject == null)
        {
            taggedObject = GameObject.FindGameObjectWithTag(tagName);
        }

        if (taggedObject != null)
        {
            taggedObject.SetActive(false);
        }
    }
}
