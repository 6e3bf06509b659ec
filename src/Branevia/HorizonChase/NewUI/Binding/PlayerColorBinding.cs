/*
 * Chooses one of four inspector-assigned image objects from the bound EPlayerColor and passes it
 * to the base image binding.
 */
using Branevia.HorizonChase.Model.Game;
using Branevia.UI.MVVM.Attributes;
using Branevia.UI.MVVM.Bindings.Graphic;
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.Binding
{
    [BindingTypes(typeof(EPlayerColor))]
    public class PlayerColorBinding : ImageBinding
    {
        public Object ImageForBlue;
        public Object ImageForRed;
        public Object ImageForGreen;
        public Object ImageForPink;
        
        public PlayerColorBinding(){}

        protected override void SetValue(object val)
        {
            // The cast requires an EPlayerColor. A colour outside these four matches no case, so
            // base.SetValue is not called and the previous image stays.
            switch ((EPlayerColor)val)
            {
                case EPlayerColor.Blue:
                    base.SetValue(ImageForBlue);
                    break;
                case EPlayerColor.Red:
                    base.SetValue(ImageForRed);
                    break;
                case EPlayerColor.Green:
                    base.SetValue(ImageForGreen);
                    break;
                case EPlayerColor.Pink:
                    base.SetValue(ImageForPink);
                    break;
            }
        }
    }
}
