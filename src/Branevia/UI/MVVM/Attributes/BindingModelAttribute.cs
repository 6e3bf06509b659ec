using System;
using System.Linq;
using System.Text;

namespace Branevia.UI.MVVM.Attributes
{
    /// <summary>
    /// BindingModelAttribute: Specify how the property binding will be injected
    /// in the target view object.
    /// 
    /// If the property name ends in "ViewModel" then the name of the target property will
    /// be the one in GetName(type)
    /// </summary>
    public class BindingModelAttribute : Attribute
    {
        private readonly string _name;

        /// <summary>
        /// Throws on a null name.
        /// </summary>
        public BindingModelAttribute(string name)
        {
            _name = name.Trim();
        }

        public BindingModelAttribute()
        {
            _name = null;
        }

        /// <summary>
        /// Without an explicit name, the words "model" and "binding" are dropped case-insensitively
        /// and spaces are put between capitalised words. For example, CarConfigViewModel becomes
        /// "Car Config View".
        /// </summary>
        public string GetName(Type targetType)
        {
            // if the name was specified, then use it as is
            if (!string.IsNullOrEmpty(_name))
            {
                // ignore targetType and return predefined name in the
                // constructor
                return _name;
            }

            // if the property didn't specify a target name, then we use
            // the declaring type name and be careful about where to split the names
            // for example, CarViewModel should be Car, but CarConfigViewModel
            // must be translated to "CarConfig"
            StringBuilder sb = new StringBuilder();
            string originalName = targetType.Name;
            Func<int, string, int> tryConsumeOptionalWord = (index, word) =>
            {
                bool match = true;
                int i = 0;
                for (; i < word.Length && (index + i) < originalName.Length; i++)
                {
                    if (char.ToLowerInvariant(word[i]) != char.ToLowerInvariant(originalName[index + i]))
                        match = false;
                }

                // A match only counts if the whole word fits before the end of the name.
                if (match && i == word.Length)
                    return word.Length;

                return 0; // default
            };

            bool hasJustAddedSpace = false;
            for (int i = 0; i < originalName.Length; i++)
            {
                // ignore words (what this is used by default would be excluded by a tailing ViewModel anyway)
                i += tryConsumeOptionalWord(i, "model");
                i += tryConsumeOptionalWord(i, "binding");

                if (i >= originalName.Length)
                    break;

                char c = originalName[i];
                // Consecutive capitals stay together. For example, "UIPanel" gives "UIPanel" and
                // not "U I Panel".
                if (char.IsUpper(c) && sb.Length > 0 && !hasJustAddedSpace)
                    sb.Append(" ");

                hasJustAddedSpace = char.IsUpper(c);
                sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
