namespace Branevia.Attributes
{
    public enum EnumFlagAttributeOption
    {
        ShowAll
    }

    /// <summary>
    /// The flags-enum inspector attribute (EnumFlagAttribute) under its plural name, with an option
    /// for the drawer.
    /// </summary>
    public class EnumFlagsAttribute : EnumFlagAttribute
    {
        public readonly EnumFlagAttributeOption Option;
        public readonly bool OptionEnabled;

        public EnumFlagsAttribute()
        {
        }

        public EnumFlagsAttribute(EnumFlagAttributeOption option, bool optionEnabled)
        {
            Option = option;
            OptionEnabled = optionEnabled;
        }
    }
}
