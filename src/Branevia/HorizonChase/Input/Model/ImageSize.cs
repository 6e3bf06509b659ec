/*
 * Gives two sizes for user images: Small (0) and Big (1).
 */
namespace Branevia.HorizonChase.Input.Model
{
    public enum ImageSize
    {
        Small,
        Big
    }
}
