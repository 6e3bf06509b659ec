/*
 * Places one prop on a player's track. It drops coins, nitros and fuel that the current game mode
 * does not use, swaps the plain coin prefab for the boost or golden variant, and spawns and
 * positions the instance. It also links successive nearby boost coins into groups, and marks props
 * set wide of the track as far so their colliders stay off.
 */
using Branevia.Util;
using UnityEngine;

public class PropView : MonoBehaviour
{
    [SerializeField]
    private const float m_zToStartColliding = 105f;
    public float ZToStartColliding => m_zToStartColliding;
    
    private BoostCoin _lastBoostCoin;
    private float _lastBoostCoinOffsetX;
    
    public void SpawnProp(PropData p_prop, Vector3 p_position, TrackManager track)
    {
        bool propIsCoin = p_prop.Prefab.GetComponent<RaceCoin>() != null;
        bool propIsNitro = p_prop.Prefab.GetComponent<RaceNitro>() != null;
        bool propIsFuel = p_prop.Prefab.GetComponent<RaceFuel>() != null;

        if (propIsCoin && 
            !Branevia.HorizonChase.Data.StaticData.GameModeData.HasRaceCoins && 
            !Branevia.HorizonChase.Data.StaticData.GameModeData.HasBoostCoins && 
            !Branevia.HorizonChase.Data.StaticData.GameModeData.HasGoldenCoins)
        {
            return;
        }
        if (propIsNitro && !Branevia.HorizonChase.Data.StaticData.GameModeData.HasRaceNitros)
        {
            return;
        }
        if (propIsFuel && !Branevia.HorizonChase.Data.StaticData.GameModeData.HasRaceFuel)
        {
            return;
        }

        GameObject prefab = p_prop.Prefab;

        // Golden coins win: with golden coins on, the second check replaces the plain coin even
        // when boost coins are also on.
        if (Branevia.HorizonChase.Data.StaticData.GameModeData.HasBoostCoins &&
            !Branevia.HorizonChase.Data.StaticData.GameModeData.HasGoldenCoins &&
            prefab == RRApplication.Instance.Resources.OriginalCoinPrefab)
        {
            prefab = RRApplication.Instance.Resources.BoostCoinPrefab;
        }
        
        if (Branevia.HorizonChase.Data.StaticData.GameModeData.HasGoldenCoins &&
            prefab == RRApplication.Instance.Resources.OriginalCoinPrefab)
        {
            prefab = RRApplication.Instance.Resources.GoldenCoinPrefab;
        }

        GameObject collidableity = prefab.Spawn(p_position, Quaternion.identity);

        PropAutoMover autoMover = collidableity.GetComponent<PropAutoMover>();
        PropCollidable collidable = collidableity.GetComponent<PropCollidable>();
        if (autoMover == null)
        {
            autoMover = collidableity.AddComponent<PropAutoMover>();

        }

        // Track must be set before SetOffsetX, which reads the track's prop module distance, and
        // the offset and yaw are set before ReactivateProp marks the prop in use.
        autoMover.Track = track;
        float offsetX = autoMover.SetOffsetX(p_prop.Position, p_prop.TrackOffset);
        
        autoMover.ReactivateProp(p_prop);
        autoMover.PropScale = new Vector3(p_prop.Scale, p_prop.Scale, p_prop.Scale);
        collidableity.transform.parent = null;
        collidableity.SetLayerRecursive(CameraLayers.LayersList[track.PlayerId]);

        if (collidable != null)
        {
            // Collidable props get their full scale at once, replacing the 0.1 scale that
            // ReactivateProp set.
            collidableity.transform.localScale = autoMover.PropScale;
        }

        BoostCoin boostCoin = collidableity.GetComponent<BoostCoin>();

        // _lastBoostCoin persists across calls, so each boost coin joins the previous one when it
        // lies within 4.5 in sideways offset and 30 in depth; otherwise the previous chain is
        // closed. Example: offsets of 3 and 6 with depths 20 apart link up. CalculateGroupSize
        // then relabels the whole chain with the new size.
        if (boostCoin != null)
        {
            boostCoin.PreviousBoostCoin = null;

            if (_lastBoostCoin != null)
            {
                float absoluteXDistFromLast = Mathf.Abs(_lastBoostCoinOffsetX - offsetX);
                float absoluteZDistFromLast = Mathf.Abs(_lastBoostCoin.transform.position.z - p_position.z);

                if (absoluteXDistFromLast < 4.5f && absoluteZDistFromLast < 30.0f)
                {
                    boostCoin.PreviousBoostCoin = _lastBoostCoin;
                    _lastBoostCoin.NextBoostCoin = boostCoin;
                }
                else
                {
                    _lastBoostCoin.NextBoostCoin = null;
                }
            }
            
            boostCoin.CalculateGroupSize();

            _lastBoostCoin = boostCoin;
            _lastBoostCoinOffsetX = offsetX;
        }

        if (collidable != null)
        {
            if (collidable.MeshRenderer != null)
            {
                var p_propHalfMesh = collidable.MeshRenderer.bounds.extents.x;
                // Far means the prop's inner edge is more than 5 from the track: an offset of 7
                // with a half width of 2.5 gives 4.5, so the prop is not far.
                collidable.IsFarFromTrack = (p_prop.TrackOffset - p_propHalfMesh) > 5f;
            }
            else
            {
                collidable.IsFarFromTrack = p_prop.TrackOffset > 5f;
            }
            
            if (collidable.IsFarFromTrack)
            {
                collidable.SetCollider(false);
            }
        }

        track.Environment.OverrideShadowMaterials(collidableity);
    }
}
