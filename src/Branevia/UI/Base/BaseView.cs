using Branevia.UI.Base.Config;
using UnityEngine;

namespace Branevia.UI.Base
{
    /// <summary>
    /// A screen of the UI: while it exists its ViewConfiguration is registered with the UIManager,
    /// which shows it in the states the configuration lists.
    /// </summary>
    public class BaseView<TController> : MonoBehaviour where TController : BaseController
    {
        private ViewConfiguration _configuration;

        protected virtual void Awake()
        {
            _configuration = GetComponent<ViewConfiguration>();
            UIManager.Instance.Register(_configuration);
        }

        protected virtual void OnDestroy()
        {
            UIManager.Instance.Unregister(_configuration);
        }
    }
}
