/*
 * Describes one car as a serializable GameItem: its name and motor sound type, speed and handling
 * stats, prefab and nitro data, unlock cost and conditions, honk clips, camera offsets and the
 * index by which the replay server knows it. Two instances count as equal when Name and MotorType
 * both match, whatever their other fields hold.
 */
using System;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game;
using UnityEngine;

[Serializable]
public class CarModel : GameItem
{
    #region Enum
    /// <summary>
    /// None is 0, so a field never set in the Inspector shows no unlock icon.
    /// </summary>
    public enum IconToUseUnlock
    {
        None = 0,
        Token = 1,
        GoldenTrophy = 2,
        ProTrophy = 3,
    }
    #endregion

    #region Fields
    public string Name;

    public MotorType MotorType;
    public float MinMotorPitch = 1f;
    public float MaxMotorPitch = 1.35f;


    #region Car stats & handling
#region Speed and acceleration
    public float MaxSpeedInKPH = 500;
    public float ZeroToMaxSpeedInSeconds = 18.3f;
#endregion
#region Handling
public float TurningStrength = 12f;
#endregion
public float TankCapacity = 100f;
public bool UsePerfectStartCurve = true;
#endregion

    public GameObject ModelPrefab;

    public NitroEngineData NitroData;

    /// <summary>
    /// When this list has entries, CarModelDataList.GetAvailableEnemyCars offers the car as an
    /// opponent only for those cup ids; null or empty means no restriction.
    /// </summary>
    public List<string> ShowAsEnemyOnlyInCups;

    public Vector3 CarUIOffset;

    public int TokenCost;

    /// <summary>
    /// A non-empty value is stored by CarModelDataList as this car's unlocking cup, keyed by
    /// ItemId.
    /// </summary>
    public string UnlockedBy;

    public string CustomUnlockKey;

    public IconToUseUnlock IconToUse;

    public AudioClip HonkSound;

    public AudioClip SpecialHonkSound;

    [Header("Camera offset settings")]
    public Vector3 CameraPrefabPositionOffset;

    public Vector3 CameraPrefabRotationOffset;
    public Vector3 SkyPositionOffset;

    [Header("Car Unlock Pos & Rot Overrides")]
    public bool OverrideCameraPosition;

    public Vector3 CarUnlockCameraPosition;
    public Vector3 CarUnlockCameraRotation;

    [Header("Extra Campaign")]
    public bool AllowAsEnemyInExtraCampaign;

    [Header("SERVER CONFIG DATA - NEVER CHANGE THIS")]
    [Header("UNLESS YOU'RE REALLY SURE WHAT YOU'RE DOING")]
    [ReadOnly]
    public int ReplayDataIndexOnServer;
    #endregion
    public override bool Equals(object p_obj)
    {
        if (p_obj == null)
        {
            return false;
        }
        var carModel = p_obj as CarModel;
        if (carModel == null)
        {
            return false;
        }
        // Uses ordinal, case-sensitive string comparison, so "Racer" and "racer" are different
        // cars.
        return (Name.Equals(carModel.Name) && MotorType == carModel.MotorType);
    }
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
