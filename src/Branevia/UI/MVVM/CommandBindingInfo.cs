using System.Reflection;

namespace Branevia.UI.MVVM
{
    /// <summary>
    /// Command binding info.
    /// </summary>
    public class CommandBindingInfo
    {
        public string FullName;

        public MethodInfo MethodInfo;
    }
}
