/*
 * Builds the cup selection views in two phases around profile loading. BeforeProfileStart
 * instantiates one view per CupData entry under that entry's parent transform. AfterProfileStart
 * then fills each view with the cup item data, the localized name, the price, the flag texture and
 * the unlock state, matching views to entries by list index. BeforeProfileStart must therefore run
 * first and only once; otherwise the index pairing between the two lists no longer lines up.
 */
using System.Collections.Generic;
using Branevia.HorizonChase.NewUI.ViewModel;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class CupPlacementManager : MonoBehaviour
    {
        public GameObject CupTemplate;
        public GameItemContainer ItemContainer;

        public List<CupData> CupDataList = new List<CupData>();
        private readonly List<CupViewModel> _instantiatedCups = new List<CupViewModel>();

        public void BeforeProfileStart()
        {
            for (var i = 0; i < CupDataList.Count; i++)
            {
                CupData data = CupDataList[i];
                CupViewModel cup = Instantiate(CupTemplate, data.Parent).GetComponent<CupViewModel>();
                cup.transform.localScale = Vector3.one;
                cup.transform.localPosition = Vector3.zero;
                cup.transform.localRotation = Quaternion.identity;
                // Added in the same order as CupDataList, which is what lets AfterProfileStart use
                // the same index for both lists.
                _instantiatedCups.Add(cup);
            }
        }


        public void AfterProfileStart()
        {
            for (var i = 0; i < CupDataList.Count; i++)
            {
                CupData data = CupDataList[i];
                CupViewModel cup = _instantiatedCups[i];
                var cupData = GameItemContainer.Instance.GetGameItem<com.branevia.retroracers.model.item.game.cup.Cup>(
                    data.ItemId);
                if (cupData == null)
                {
                    // Returning rather than skipping means every cup after a missing item stays
                    // unfilled.
                    return;
                }

                // The cup's list index is passed along with the item name to build the localized
                // label.
                cup.CupName.Value = LocalizationManager.GetPlanetCupLocalized(cupData.ItemName, i);
                cup.CupIndex = i;
                cup.CupPrice.Value = cupData.TokenCost;
                cup.FlagTexture.Value = data.FlagTexture;
                cup.CupItem = cupData;
                // Unlock state is checked through a PlayerCup built from the cup item.
                cup.Available = UserProfilePersistence.Instance.HasCupUnlocked(
                    new com.branevia.retroracers.model.item.player.cup.PlayerCup(cupData));
                // Called last, after every field it may read has been assigned.
                cup.ResetStatus();
            }
        }

        [System.Serializable]
        public class CupData
        {
            public string ItemId;
            public Transform Parent;
            public Texture FlagTexture;
        }
    }
}
