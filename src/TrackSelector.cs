/*
 * Lazily creates a persistent selector from the TrackSelector resource prefab and records which
 * race to load by item id.
 */
using Branevia.HorizonChase.Data;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

public class TrackSelector : MonoBehaviour
{
    private static TrackSelector _instance;

    public static TrackSelector Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }
            var prefab = Resources.Load("TrackSelector");
            TrackSelector selector = ((GameObject)Instantiate(prefab)).GetComponent<TrackSelector>();
            DontDestroyOnLoad(selector);
            _instance = selector;

            return _instance;
        }
    }

    public void SetTrackToLoad(string trackID)
    {
        com.branevia.retroracers.model.item.game.GameItem gameItem = GameItemContainer.Instance.GetGameItem(trackID);

        // The item is stored through an as cast, so an id whose item is not a Race sets
        // StaticData.Race to null.
        StaticData.Race = gameItem as Race;
    }
}
