/*
 * Declares three main-thread update hooks plus WorkerUpdate, which receives the frame's delta
 * time.
 */
namespace Branevia.HorizonChase.Manager
{
    public interface IUpdateable
    {
        void MainUpdate();
        void MainFixedUpdate();
        void MainLateUpdate();
        void WorkerUpdate(float deltaTime);
    }
}
