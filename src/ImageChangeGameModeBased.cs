/*
 * Sets this object's Image sprite from the selected game mode each time it is enabled. Default is
 * used for None, for any other mode, or for a mode whose sprite is unassigned.
 */
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;
using UnityEngine.UI;

public class ImageChangeGameModeBased : MonoBehaviour
{
    public Sprite Default;
    public Sprite Campaing;
    public Sprite LiveTrials;
    public Sprite Tournament;
    public Sprite Endurance;

    void OnEnable()
    {
        Image image = null;
        // Does nothing on objects without an Image component.
        if (!(image = GetComponent<Image>()))
            return;

        switch (StaticData.SelectedGameMode)
        {
            case EGameMode.None:
                SetImage(null, image);
                break;
            case EGameMode.Campaign:
                SetImage(Campaing, image);
                break;
            case EGameMode.Tournament:
                SetImage(Tournament, image);
                break;
            case EGameMode.Endurance:
                SetImage(Endurance, image);
                break;
            case EGameMode.LiveTrials:
                SetImage(LiveTrials, image);
                break;
            default:
                SetImage(null, image);
                break;
        }
    }

    void SetImage(Sprite tex, Image image)
    {
        // A missing sprite falls back to Default, so a mode can be left empty in the Inspector.
        if (tex == null)
        {
            image.sprite = Default;
            return;
        }
        image.sprite = tex;
    }
}
