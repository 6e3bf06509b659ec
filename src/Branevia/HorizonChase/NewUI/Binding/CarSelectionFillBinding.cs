/*
 * Animates the car-selection stat bars to the values in a CarSelectionFillData. It tweens three
 * fill images using the duration and easing of the nearest parent CarSelectionManager. The
 * optional endurance bar and stat label are updated without a tween.
 */
using Branevia.HorizonChase.Audio;
using Branevia.HorizonChase.NewUI.Binding;
using Branevia.HorizonChase.NewUI.Component;
using Branevia.HorizonChase.NewUI.ViewModel;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using DG.Tweening;
using Branevia.Util;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Binding
{
    [BindingTypes(typeof(CarSelectionFillData))]

    public class CarSelectionFillBinding : Branevia.UI.MVVM.Binding
    {
        public Image FillImage;

        public Image FillImageSum;

        public Image FillImageUpgrade;

        public Image FillEndurance;

        public Text Stat;

        /// <summary>
        /// Found lazily on the first SetValue and then reused. It supplies FillAnimationTime and
        /// Easing.
        /// </summary>
        CarSelectionManager _carSelectionManager;

        protected override void SetValue(object val)
        {
            if(_carSelectionManager == null){
                _carSelectionManager = GetComponentInParent<CarSelectionManager>();
            }

            // Values that are not CarSelectionFillData are ignored.
            var data = val as CarSelectionFillData;

            if (data != null)
            {
                // Each tween starts from the bar's current fillAmount and begins after 0.1 s.
                DOTween.To(() => FillImage.fillAmount, x => FillImage.fillAmount = x, data.Fill, _carSelectionManager.FillAnimationTime).SetEase(_carSelectionManager.Easing).SetDelay(0.1f);
                DOTween.To(() => FillImageSum.fillAmount, x => FillImageSum.fillAmount = x, data.FillSum, _carSelectionManager.FillAnimationTime).SetEase(_carSelectionManager.Easing).SetDelay(0.1f);
                // The upgrade bar runs in a quarter of the time. For example, with
                // FillAnimationTime 0.8 s it fills in 0.2 s.
                DOTween.To(() => FillImageUpgrade.fillAmount, x => FillImageUpgrade.fillAmount = x, data.FillUpgrade, _carSelectionManager.FillAnimationTime / 4).SetEase(_carSelectionManager.Easing).SetDelay(0.1f);

                if(FillEndurance != null) {
                    // The endurance bar jumps straight to its value.
                    FillEndurance.fillAmount = data.FillEndurance;
                }

                if(Stat != null) {
                    // The label text changes after 0.2 s, inside the tweens' running time.
                    EventProxy.InvokeLater(0.2f, () => {
                        Stat.text = data.Stat; 
                    });
                }
            }
        }

    }
}
