/*
 * Provides extension and lookup helpers for uGUI dropdowns and the InControl input module.
 */
using InControl;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class UIUtils
{
  public static bool IsOpen(this Dropdown dropdown)
  {
    // The dropdown counts as open when a direct child named exactly "Dropdown List" exists.
    return dropdown.transform.Find("Dropdown List") != null;
  }

  public static InControlInputModule InControlInputModule
  {
    get
    {
      EventSystem eventSystem = EventSystem.current;
      // Returns null when there is no current EventSystem or it has no such module.
      if (eventSystem == null)
      {
        return null;
      }
      return eventSystem.GetComponent<InControlInputModule>();
    }
  }
}
