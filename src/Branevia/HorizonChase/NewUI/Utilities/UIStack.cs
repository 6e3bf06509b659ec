/*
 * Declares an empty component that adds no behavior of its own.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Utilities
{
  public class UIStack : MonoBehaviour
  {
  }
}
