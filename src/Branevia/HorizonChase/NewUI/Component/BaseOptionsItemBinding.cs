/*
 * Base binding for options-menu items. It accepts only OptionsItemModelBinding values, keeps the
 * last one, and asks it to refresh its texts whenever localization changes while the component is
 * enabled.
 */
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.HorizonChase.NewUI.Component
{

	[BindingTypes(typeof(OptionsItemModelBinding))]
	public abstract class BaseOptionsItemBinding : Branevia.UI.MVVM.Binding
	{
		protected OptionsItemModelBinding _itemData;

		/// <summary>
		/// Filters out null or wrong-type values, so subclasses override the typed overload only.
		/// </summary>
		protected override void SetValue(object obj)
		{
			var itemData = obj as OptionsItemModelBinding;

			if (null == itemData)
			{
				return;
			}

			this.SetValue(itemData);
		}

		/// <summary>
		/// Subclasses that override this should call base so _itemData is stored for later
		/// OnLocalize calls.
		/// </summary>
		public virtual void SetValue(OptionsItemModelBinding itemData)
		{
			this._itemData = itemData;
		}

		#region MonoBehaviour 

		protected override void OnEnable()
		{
			base.OnEnable();

			// Subscribes, then refreshes at once so texts match the language that was active while
			// the component was disabled.
			TextLocalization.OnLocalize += OnLocalize;
			OnLocalize();
		}

		void OnDisable()
		{
			// Unsubscribes so a disabled item no longer reacts to language changes.
			TextLocalization.OnLocalize -= OnLocalize;
		}

		void OnLocalize()
		{
			if (this._itemData != null)
			{
				this._itemData.UpdateTexts();
			}
		}

		#endregion
	}
}
