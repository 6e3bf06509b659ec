/*
 * Loads the UI scene additively on Awake unless a valid scene with that name already exists.
 */
using Branevia.HorizonChase.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Branevia.HorizonChase.NewUI.Component
{
  public class LoadUIScene : MonoBehaviour
  {
    void Awake()
    {
      if (!SceneManager.GetSceneByName(HorizonScene.UI).IsValid())
      {
        SceneManager.LoadScene(HorizonScene.UI.Name, LoadSceneMode.Additive);
      }
    }
  }
}
