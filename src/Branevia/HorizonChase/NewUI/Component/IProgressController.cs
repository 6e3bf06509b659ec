/*
 * Declares two calls, one that finishes a car reward and one that finishes a skin unlock.
 */
namespace Branevia.HorizonChase.NewUI.Component
{
    public interface IProgressController
    {
        void FinishCarReward();
        void FinishSkinUnlock();
    }
}
