using System;
using System.Collections;
using Branevia.Messaging;
using Branevia.UI.MVVM;
using com.branevia.retroracers;
using com.branevia.retroracers.model.item.game.race;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// Row data for one endurance race. The track image loads asynchronously after construction;
    /// until then RaceBackground is null.
    /// </summary>
    public class EnduranceRaceModelBinding : BaseModelBinding, IDisposable
    {
        #region fields

        public Texture2D RaceBackground;
            
        public string RaceName;

        public bool IsCompleted;

        public bool IsCurrent;

        public int BestPosition;

        public bool HasPrize;

        public Signal OnPressed;

        private readonly Coroutine _imageLoadCoroutine;

        #endregion

        #region core

        public EnduranceRaceModelBinding(Race race)
        {
            RaceName = LocalizationManager.GetRaceName(race);

            // The coroutine runs on EventProxy rather than on this object, so Dispose must stop
            // it, or it can still write to a discarded binding.
            _imageLoadCoroutine = Branevia.Util.EventProxy.StartCoroutine(this.LoadIconRoutine(race.ItemId));

            OnPressed = new Signal();
        }
        
        private IEnumerator LoadIconRoutine(string trackId)
        {
            var imageData = ImageLoader.LoadTrackIcon(trackId);

            // One WaitForEndOfFrame is reused for all polls, so waiting does not allocate every
            // frame.
            var endOfFrame = new WaitForEndOfFrame();
            
            while (!imageData.IsLoaded)
            {
                yield return endOfFrame;
            }

            RaceBackground = imageData.Texture;
            
            // Views are told to refresh only after the texture is set.
            NotifyChanges();
        }

        #endregion
        
        public void ForceRefresh()
        {
            NotifyChanges();
        }


        public void Dispose()
        {
            if (_imageLoadCoroutine != null)
            {
                Branevia.Util.EventProxy.StopCoroutine(_imageLoadCoroutine);
            }
        }
    }
}
