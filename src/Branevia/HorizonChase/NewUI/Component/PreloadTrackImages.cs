/*
 * On Awake, resets the image loader's block state, queues for preloading the track icon bundle of
 * every race in every configured cup, and calls BlockLoadAll only after all of them are queued.
 */
using Branevia.HorizonChase.Loading;
using Branevia.HorizonChase.Model.Game;
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Component
{
    public class PreloadTrackImages : MonoBehaviour
    {
        private void Awake()
        {
            ImageLoader.ResetBlockState();

            foreach(TournamentConfigData.TournamentDataItem cupData in SingletonResourceScriptableObject<TournamentConfigData>.Instance.CupsData)
            {
                foreach(string raceId in cupData.Races)
                {
                    ImageLoader.PreloadImage(AssetBundleLoader.GetTrackIconBundleName(raceId), ImageLoader.ELoadingMode.AssetBundle);
                }
            }

            ImageLoader.BlockLoadAll();
        }
    }
}
