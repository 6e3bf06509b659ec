/*
 * Wraps a platform user identifier and gives it as a string through AsString.
 */
namespace Branevia.HorizonChase.Input.Model
{
    public interface IUserId
    {
        string AsString { get; }
    }
}
