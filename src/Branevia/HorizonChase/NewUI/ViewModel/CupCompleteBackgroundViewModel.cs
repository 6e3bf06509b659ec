/*
 * Swaps the renderer's material for one loaded from Resources at "Congratulations/" plus the cup
 * id, giving each cup its backdrop.
 */
using Branevia.UI.MVVM;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class CupCompleteBackgroundViewModel : SingletonViewModel<CupCompleteBackgroundViewModel>
    {
        public Renderer BackgroundMaterial;

        public void SetBackground(string cupId)
        {
            BackgroundMaterial.material = Resources.Load<Material>("Congratulations/"+ cupId);
        }
    }
}
