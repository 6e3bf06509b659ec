/*
 * Gives read-only access to a user's numeric id, name, picture and colour.
 */
using Branevia.HorizonChase.Model.Game;
using UnityEngine;

namespace Branevia.HorizonChase.Model.User
{
    public interface IUser
    {
        int Id { get; }
        string Name { get; }
        Texture2D Picture { get; }
        EPlayerColor Color { get; }
    }
}
