/*
 * Binding model for one track entry in a live trial selection list. It exposes trophy, lock,
 * selection and skin state, plus textures for the view. It keeps its list position from
 * construction and reports that index through the given callback when OnThisSelected is called.
 * The selection highlight is pushed back in through SetSelected, which notifies bound views.
 */
using Branevia.Messaging;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    [Serializable, BindingModel]
    public class LiveTrialTrackSelectionModelBinding : BaseModelBinding
    {
        public bool HasTrophy;
        public bool HasSuperTrophy;
        public bool IsLocked;
        public bool IsSelected;
        public string RaceId;
        public bool HasSkin;
        public Texture2D TrophySprite;

        public Texture2D SkinUnlockStatusSprite;
        public Texture2D LiveTrialRaceSprite;
        public Texture2D LiveTrialModeSprite;

        public Signal OnSubmitSignal = new Signal();

        private readonly int _index;
        private readonly Action<int> _onSelected;
        public LiveTrialTrackSelectionModelBinding(int index, Action<int> onSelected)
        {
            _index = index;
            _onSelected = onSelected;
        }

        public void SetSelected(bool isSelected)
        {
            IsSelected = isSelected;
            NotifyChanges();
        }

        /// <summary>
        /// Reports the index fixed at construction rather than this object, so the callback
        /// receives a list position.
        /// </summary>
        public void OnThisSelected() => _onSelected.SafeCall(_index);

        /// <summary>
        /// Lets code that sets these public fields directly push the change to bound views
        /// afterwards.
        /// </summary>
        public void NotifyChangesFromOutside() => NotifyChanges();
    }
}
