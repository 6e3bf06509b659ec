using System.Collections;
using System.Collections.Generic;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Branevia.HorizonChase.NewUI.Component
{
  public class LoadSceneList : MonoBehaviour
  {
    public List<string> OrderedList = new List<string>();
    private const int _firstAsyncIndex = 0;
    void Awake()
    {
      //Load the first script synchronously, because async doesn't work on WebGL
      for (int i = 0; i < _firstAsyncIndex; i++)
      {
        string sceneName = OrderedList[i];
        var sceneObj = SceneManager.GetSceneByName(sceneName);
        if (sceneObj.IsValid()) continue;
        SceneManager.LoadScene(new HorizonScene(sceneName), LoadSceneMode.Additive);
      }
    }

    IEnumerator Start()
    {
      yield return null; //skip this frame to let the UI show up

      for (int i = 0; i < OrderedList.Count; i++)
      {
        string sceneName = OrderedList[i];
        var sceneObj = SceneManager.GetSceneByName(sceneName);
        // Scenes already present are skipped, so repeated loads do not duplicate them.
        if (sceneObj.IsValid()) continue;

        yield return SceneManager.LoadSceneAsync(new HorizonScene(sceneName), LoadSceneMode.Additive);

        // Twelve idle frames between scene loads spread the activation cost so the menu keeps
        // drawing.
        for (int j = 0; j < 12; j++)
        {
          yield return null;
        }
      }

      yield return null; // wait a frame before reporting scene load finished

      // Set only after every listed scene is loaded, so readers can wait on it.
      StaticData.HasLoadedMainScenes = true;
      
    }
  }
}
