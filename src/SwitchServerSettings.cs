using UnityEngine;
using Branevia.Pattern.Singleton;

/// <summary>
/// ScriptableObject asset containing the server Id used for the online service on the switch.
/// </summary>
[CreateAssetMenu]
public class SwitchServerSettings : SingletonResourceScriptableObject<SwitchServerSettings>
{
    [SerializeField]
    SwitchServer MainServer;
    [SerializeField]
    SwitchServer DemoServer;

    public enum Server
    {
        Main,
        Demo
    }

    [System.Serializable]
    public class SwitchServer
    {
        public string Id;
        public string Key;
    }

    public SwitchServer GetServer()
    {
        return MainServer;
    }
}
