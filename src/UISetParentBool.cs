/*
 * Carries no logic; UIGetParentBool reads its enabled flag as a signal.
 */
using UnityEngine;

public class UISetParentBool : MonoBehaviour
{
  private void Start()
  {
  }

  private void Update()
  {
  }
}
