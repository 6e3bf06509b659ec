/*
 * Declares a MonoBehaviour that has no members of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SwitchTestScene : MonoBehaviour
{
}
