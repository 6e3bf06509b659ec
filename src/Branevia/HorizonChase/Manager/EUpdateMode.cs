/*
 * Names the three main-thread update phases an updateable can run in.
 */
namespace Branevia.HorizonChase.Manager
{
    public enum EUpdateMode
    {
        MainUpdate,
        MainFixedUpdate,
        MainLateUpdate
    }
}
