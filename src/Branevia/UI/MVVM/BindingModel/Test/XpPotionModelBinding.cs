/*
 * Binding model whose AllocateOne increments the allocated count and then schedules a change
 * notice.
 */
using Branevia.UI.MVVM.Attributes;

namespace Branevia.UI.MVVM.BindingModel.Test
{
	[BindingModel("Xp Potion Test")]
	public class XpPotionModelBinding : BaseModelBinding
    {
        public Amount AllocatedPotions;

		public void AllocateOne ()
		{
		    AllocatedPotions.Value++;
		    NotifyChanges();
		}
    }
}
