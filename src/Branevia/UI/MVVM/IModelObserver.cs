/*
 * Receives changed model data as an untyped object, so implementers cast it to the type they
 * expect.
 */
namespace Branevia.UI.MVVM
{
    public interface IModelObserver
    {
        void OnDataChanged(object data);
    }
}
