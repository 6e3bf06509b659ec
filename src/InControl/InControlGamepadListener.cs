/*
 * Creates and configures a persistent InControl manager at startup and registers the custom key
 * binding type used when bindings are loaded.
 */
using Branevia.HorizonChase.Input;
using UnityEngine;

namespace InControl
{
    public class InControlGamepadListener
    {
        [RuntimeInitializeOnLoadMethod]
        private static void OnRuntimeLoad()
        {
            GameObject managerGo = new GameObject("~InControlManager");
            UnityEngine.Object.DontDestroyOnLoad(managerGo);
            // The object stays inactive while settings are applied, so the manager's Awake and
            // OnEnable see them.
            managerGo.SetActive(false);
            InControlManager icManager = managerGo.AddComponent<InControlManager>();
            icManager.logDebugInfo = true;
            icManager.enableNativeInput = true;
            icManager.nativeInputEnableXInput = true;
            managerGo.SetActive(true);
            InputManager.RegisterCustomLoadBindingType<HorizonKeyBindingSource>(BindingSourceType.KeyBindingSource);
        }
    }
}
