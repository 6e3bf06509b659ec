/*
 * PreLoad stores this instance, cast to T, in the static Instance and then runs the overridable
 * PreWarm hook.
 */
namespace Branevia.UI.MVVM
{
    public class SingletonViewModel<T> : ViewModel, IPreLoad where T : ViewModel
    {
        public static T Instance { get; private set; }

        public virtual void PreLoad()
        {
            Instance = this as T;
            PreWarm();
        }

        public virtual void PreWarm()
        {
        }
    }
}
