/*
 * Minimal binding model with one Name property whose setter schedules a change notice on every
 * assignment, even of an equal value.
 */
using Branevia.UI.MVVM.Attributes;

namespace Branevia.UI.MVVM.BindingModel.Test
{
    [BindingModel]
    public class SkillModelBinding : BaseModelBinding
    {
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyChanges();
            }
        }

        private string _name;
    }
}
