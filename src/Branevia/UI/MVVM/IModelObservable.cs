/*
 * Lets IModelObserver instances register with a model and unregister from it.
 */
namespace Branevia.UI.MVVM
{
    public interface IModelObservable
    {
        void Subscribe(IModelObserver observer);

        void Unsubscribe(IModelObserver observer);
    }
}
