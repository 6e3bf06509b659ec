/*
 * Lists the avatar sizes that can be requested from an account provider: MEDIUM or LARGE.
 */
using UnityEngine;

namespace Branevia.HorizonChase.Platform.Interfaces
{
    public enum AvatarSize
    {
        MEDIUM = 0,
        LARGE = 1
    };
}
