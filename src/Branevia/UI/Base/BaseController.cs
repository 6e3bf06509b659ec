namespace Branevia.UI.Base
{
    /// <summary>
    /// Controller type of a BaseView; the views of this game need none of their own.
    /// </summary>
    public class BaseController
    {
    }
}
