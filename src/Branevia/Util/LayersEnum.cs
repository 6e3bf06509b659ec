using Branevia.HorizonChase.NewUI;

namespace Branevia.Util
{
    /// <summary>
    /// UI layers by name; PopUp2 is the generic popup's layer (UIStateManager.HideGenericPopup).
    /// </summary>
    public static class LayersEnum
    {
        public const int PopUp2 = UILayers.Popup;
    }
}
