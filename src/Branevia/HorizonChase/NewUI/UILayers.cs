namespace Branevia.HorizonChase.NewUI
{
    /// <summary>
    /// Used to know the layer in which each screen or popup is being displayed.
    /// </summary>
    public static class UILayers
    {
        public const int None = -1;

        public const int Base = 0;
        public const int OptionsUnlocksDefeat = 1;
        public const int UserLogin = 2;

        public const int Popup = 5;

        public const int Loading = 10;

        /// <summary>
        /// Debug is 31, which is above Count (30).
        /// </summary>
        public const int Debug = 31;
        public const int Count = 30;
    }
}
