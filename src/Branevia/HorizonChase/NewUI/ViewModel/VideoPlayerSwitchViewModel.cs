namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// The Switch video screen; unused on this build.
    /// </summary>
    public class VideoPlayerSwitchViewModel : Branevia.UI.MVVM.ViewModel
    {
    }
}
