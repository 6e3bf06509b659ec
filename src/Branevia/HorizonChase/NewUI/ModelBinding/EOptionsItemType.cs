/*
 * Lists the kinds of options menu controls, from dropdowns to dotted sliders.
 */
namespace Branevia.HorizonChase.NewUI.ModelBinding
{
    public enum EOptionsItemType
    {
        Dropdown,
        LeftRight,
        InputButtonList,
        DottedSlider
    }
}
