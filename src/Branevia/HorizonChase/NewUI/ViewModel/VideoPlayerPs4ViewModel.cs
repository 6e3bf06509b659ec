namespace Branevia.HorizonChase.NewUI.ViewModel
{
    /// <summary>
    /// The PS4 video screen; nothing plays it on this build, so IsPlaying stays false.
    /// </summary>
    public class VideoPlayerPs4ViewModel : Branevia.UI.MVVM.ViewModel
    {
        public static bool IsPlaying;
    }
}
