/*
 * Draws an IMGUI debug panel on each OnGUI call. It shows the time, the EventSystem's selected
 * object and that object's parent chain, then a history of earlier selections. Each change of
 * selection prepends an entry to two parallel lists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
public class DebugEventSystem : MonoBehaviour
{

    private EventSystem _eventSystem;
    private GameObject _lastSelectedObject;

    private List<string> _lastSelectedList = new List<string>();
    private List<string> _lastSelectedParentList = new List<string>();

    private void Start()
    {
    }

    private void OnGUI()
    {
        // The EventSystem is found lazily and that call draws nothing; the search repeats on every
        // call until one exists.
        if (_eventSystem == null)
        {
            _eventSystem = FindObjectOfType<EventSystem>();
            return;
        }

        string selObj = "none";
        if (_eventSystem.currentSelectedGameObject != null)
        {
            selObj = _eventSystem.currentSelectedGameObject.ToString();
        }

        GUILayout.BeginVertical("box");

        GUILayout.Label(Time.time.ToString());

        // Size and color are set on the shared GUI skin, so each change affects every later label
        // until it is set back.
        GUI.skin.label.fontSize = 23;

        GUI.color = Color.red;
            GUILayout.Label(selObj);

        if (_eventSystem.currentSelectedGameObject != null)
        {
            GUI.skin.label.fontSize = 17;
            GUILayout.Label(GetAllParents(_eventSystem.currentSelectedGameObject));
            GUI.skin.label.fontSize = 23;
        }

        GUI.color = Color.white;

        // Both lists grow together, so index i means the same selection in each. Entry 0 is the
        // current selection, which is why the history loop starts at 1.
        if (_lastSelectedObject != _eventSystem.currentSelectedGameObject)
        {
            _lastSelectedList.Insert(0, selObj + " " + Time.time);
            _lastSelectedObject = _eventSystem.currentSelectedGameObject;

            if (_eventSystem.currentSelectedGameObject != null)
                _lastSelectedParentList.Insert(0, GetAllParents(_eventSystem.currentSelectedGameObject));
            else
                _lastSelectedParentList.Insert(0, "none");
        }

        GUILayout.Space(5);
        for (int i = 1; i < _lastSelectedList.Count; i++)
        {
            var sel = _lastSelectedList[i];
            GUILayout.Label(sel);
            var sel2 = _lastSelectedParentList[i];
            GUI.skin.label.fontSize = 17;
            GUILayout.Label(sel2);
            GUI.skin.label.fontSize = 23;
        }
        GUILayout.EndVertical();

    }

    /// <summary>
    /// Walks upward from the parent and appends each name followed by " -&gt; ". For example,
    /// Button under Panel under Canvas gives "Panel -&gt; Canvas -&gt; "; a root object gives an
    /// empty string.
    /// </summary>
    public static string GetAllParents(GameObject childObject)
    {
        string result = string.Empty;

        var transform = childObject.transform;
        while (transform.parent != null)
        {
            result += transform.parent.name;

            if (transform.parent != null)
            {
                result += " -> ";
            }

            transform = transform.parent;
        }

        return result;
    }
}
