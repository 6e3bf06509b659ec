/*
 * Marks a UI subtree as belonging to one player for the ScreenMappedAction components below it.
 */
using UnityEngine;

namespace Branevia.HorizonChase.NewUI.ScreenMappedActions
{
    public class ScreenMappedActionsRoot : MonoBehaviour
    {
        public ETargetPlayer TargetPlayer;
    }
}
