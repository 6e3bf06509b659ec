/*
 * Drives two shader floats on a list of materials each frame: _Speed from Speed scaled into 0 to
 * 1, and _Direction from a decaying signal built from frame-to-frame changes in LateralSpeed.
 * Start registers the component with an enclosing PlayerCarTrackView, which then writes
 * LateralSpeed, and adds Subroot's materials whose names contain "hair".
 */
using System.Collections.Generic;
using Branevia.HorizonChase;
using Branevia.HorizonChase.Data;
using Branevia.HorizonChase.Model.Game;
using UnityEngine;

public class CarShaderEffects : MonoBehaviour
{
    public float Speed;
    public float LateralSpeed;
    public Transform Subroot;
    public List<Material> Materials;
    public float _lastLateralSpeed;
    public float _currentLateralSpeed;
    public int? playerNumber;

    void Start()
    {
        var playeCar = this.transform.GetComponentInParent<PlayerCarTrackView>();
        if (playeCar != null)
        {
            playeCar.SetupSpecialShader(this);
            var playerCar = playeCar.GetPlayerCar();
            if (playerCar != null)
            {
                this.playerNumber = playerCar.GetPlayerId();
                if (this.playerNumber != null)
                {
                    playerCar.SetupSpecialShader(this);
                }
            }

        }



        var hairRenderer = Subroot.GetComponent<MeshRenderer>();
        foreach (var material in hairRenderer.materials)
        {
            if (material.name.Contains("hair"))
            {
                this.Materials.Add(material);
            }
        }
    }

    void Update()
    {
        // Adds the negative change in LateralSpeed; going from 0 to 0.5 adds -0.5, which the next
        // line eases toward zero at deltaTime*3 per frame.
        _currentLateralSpeed += _lastLateralSpeed - LateralSpeed;
        _currentLateralSpeed = Mathf.Lerp(_currentLateralSpeed, 0, Time.deltaTime * 3);
        _lastLateralSpeed = LateralSpeed;
        foreach (var material in Materials)
        {
            float value = 100;
            // Speed 50 gives 0.5, anything from 100 up gives 1, and negatives give 0.
            value = Mathf.Clamp(Speed, 0, 100) / value;
            material.SetFloat("_Speed", value);
            // The direction is negated only when mirror mode is unlocked and ExtraCampaign is the
            // selected mode.
            if (UserProfilePersistence.Instance.IsExtraUnlockableEnabled(com.branevia.retroracers.model.item.game.extras.ExtraUnlockable.MirrorMode)
                &&
                StaticData.SelectedGameMode == EGameMode.ExtraCampaign)
            {
                material.SetFloat("_Direction", -Mathf.Clamp(_currentLateralSpeed, -1, 1));

            }
            else
            {
                material.SetFloat("_Direction", Mathf.Clamp(_currentLateralSpeed, -1, 1));

            }
        }
    }

    /// <summary>
    /// Maps value linearly from [from1,to1] to [from2,to2]; 5 in [0,10] to [0,100] gives 50. from1
    /// and to1 must differ.
    /// </summary>
    public static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
