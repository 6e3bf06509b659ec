/*
 * Clears every game upgrade from the player profile, then grants a per-cup set of demo upgrades
 * taken from an editable asset that maps cup enums to lists of upgrade enums. The view-state
 * handler acts only on entering "CAR_SELECTION", and it cleans before it unlocks.
 * DemoUpgradeUnlockData turns the enum values into string item ids through two fixed maps. Awake
 * destroys the component immediately.
 */
using System.Collections.Generic;
using UnityEngine;
using Branevia.UI.Base;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.upgrade;

namespace Branevia.HorizonChase
{
    public class DemoUpgradeUnlock : MonoBehaviour
    {
        public DemoUpgradeUnlockData Data;
        private void Awake()
        {
            DestroyImmediate( this );
        }
        private void Start()
        {
            UIManager.Instance.OnAfterViewStateChange += InstanceOnAfterViewStateChange;
        }

        /// <summary>
        /// Cleaning runs before unlocking, so the profile's upgrades are reset first and then
        /// refilled from the cup's list; any other state name leaves the profile untouched.
        /// </summary>
        private void InstanceOnAfterViewStateChange( string previous, string current, int layer, object arg )
        {
            if ( current == "CAR_SELECTION" )
            {
                CleanAllUserData();
                UnlockDemoData();
            }
        }

        /// <summary>
        /// Removal covers every Upgrade item the game container knows, not only what the player
        /// owns. Each item is wrapped in a new PlayerUpgrade so it can be passed to RemoveUpgrade.
        /// </summary>
        private void CleanAllUserData()
        {
            var upgrades = GameItemContainer.Instance.GetItemsOfType<Upgrade>();
            for ( int i = 0; i < upgrades.Count; ++i )
            {
                var p_upgrade = new PlayerUpgrade( upgrades[i] );
                UserProfilePersistence.Instance.RemoveUpgrade( p_upgrade );
            }
        }

        /// <summary>
        /// The cup name comes from StaticData.LastSelectedCup.ItemName and has to equal one of the
        /// "cup_..." strings in the data asset. GetUpgradesToUnlock returns null when no cup
        /// matches.
        /// </summary>
        private void UnlockDemoData()
        {
            var l_upgradesId = Data.GetUpgradesToUnlock( Branevia.HorizonChase.Data.StaticData.LastSelectedCup.ItemName );
            foreach ( var upgradeId in l_upgradesId )
            {
                Upgrade gameUpgrade = GameItemContainer.Instance.GetGameItem<Upgrade>(upgradeId);
                PlayerUpgrade playerUpgrade = new PlayerUpgrade(gameUpgrade);

                // Ids the player container already holds are logged and skipped, so a repeated
                // visit adds nothing twice.
                if ( PlayerItemContainer.Instance.HasPlayerItem( playerUpgrade.ItemId ) )
                {
                    Debug.Log( "Already has Upgrade: " + playerUpgrade.ItemId );
                    continue;
                }

                // The unlock animation is marked as seen before the upgrade is written to the
                // profile.
                playerUpgrade.SetUnlockAnimationAsSeen();
                UserProfilePersistence.Instance.AddPlayerUpgradeToUserProfile( playerUpgrade );
            }
        }
    }

    /// <summary>
    /// Editable asset: Unlockables pairs a Cup with the Upgrade enums to grant, and the private
    /// maps turn enums into ids, for example Cup.SouthAfrica into "cup_south_africa".
    /// </summary>
    public class DemoUpgradeUnlockData : ScriptableObject
    {
        public enum Cup
        {
            California,
            Chile,
            Brazil,
            SouthAfrica,
            Greece,
            Iceland,
            UnitedArabEmirates,
            India,
            China,
            Japan,
            Australia,
            Hawaii

        }

        public enum Upgrade
        {
            Engine,
            Differentials,
            Nitro,
            Turbo,
            Suspension,
            FuelSystem,
            Gearbox,
            Exhaust,
            RimsTires,
            BodyKit,
            AirIntake,
            Ecu
        };

        /// <summary>
        /// Both maps are private and filled only in the constructor, so they are not part of the
        /// serialized asset data.
        /// </summary>
        Dictionary<Upgrade, string> _upgradeDictionary;
        Dictionary<Cup, string> _cupDictionary;

        /// <summary>
        /// Marked Serializable so each cup-to-upgrades pairing can be edited as an element of
        /// Unlockables.
        /// </summary>
        [System.Serializable]
        public class CupUnlockables
        {
            public Cup Cup;
            public List<Upgrade> Upgrades;
        }
        public List<CupUnlockables> Unlockables;

        public DemoUpgradeUnlockData()
        {
            _upgradeDictionary = new Dictionary<Upgrade, string>{
                {Upgrade.Engine,    "upgrade_engine"},
                {Upgrade.Differentials, "upgrade_differentials"},
                {Upgrade.Nitro,     "upgrade_nitro"},
                {Upgrade.Turbo,     "upgrade_turbo"},
                {Upgrade.Suspension,"upgrade_suspension"},
                {Upgrade.FuelSystem,"upgrade_fuel_system"},
                {Upgrade.Gearbox,   "upgrade_gearbox"},
                {Upgrade.Exhaust,   "upgrade_exhaust"},
                {Upgrade.RimsTires, "upgrade_rims_and_tires"},
                {Upgrade.BodyKit,   "upgrade_body_kit"},
                {Upgrade.AirIntake, "upgrade_air_intake"},
                {Upgrade.Ecu,       "upgrade_ecu"}
            };

            _cupDictionary = new Dictionary<Cup, string>
            {
                {Cup.California,            "cup_california"},
                {Cup.Chile,                 "cup_chile"},
                {Cup.Brazil,                "cup_brazil"},
                {Cup.SouthAfrica,           "cup_south_africa"},
                {Cup.Greece,                "cup_greece"},
                {Cup.Iceland,               "cup_iceland"},
                {Cup.UnitedArabEmirates,    "cup_united_arab_emirates"},
                {Cup.India,                 "cup_india"},
                {Cup.China,                 "cup_china"},
                {Cup.Japan,                 "cup_japan"},
                {Cup.Australia,             "cup_australia"},
                {Cup.Hawaii,                "cup_hawaii"},
            };

            Unlockables = new List<CupUnlockables>();
        }

        /// <summary>
        /// Scans the cup map for the entry whose string equals cupId, takes the first Unlockables
        /// element with that Cup, and maps each enum through _upgradeDictionary. For example,
        /// "cup_chile" with [Nitro, Turbo] yields ["upgrade_nitro", "upgrade_turbo"]. Duplicate
        /// enums give duplicate ids, and an unmatched cupId is logged and returns null.
        /// </summary>
        public List<string> GetUpgradesToUnlock(string cupId)
        {
            List<string> upgradesList = new List<string>();
            foreach (var cup in _cupDictionary)
            {
                if (cup.Value == cupId)
                {
                    var inspector = Unlockables.Find( x => x.Cup == cup.Key ).Upgrades;
                    foreach ( var enumUpgrade in inspector)
                    {
                        upgradesList.Add( _upgradeDictionary[enumUpgrade] );
                    }

                    return upgradesList;
                }

            }

            Debug.Log( "Something wrong with Demo Unlock" );
            return null;
        }
    }
}
