/*
 * Options row that changes a numeric setting by a fixed step on left and right navigation moves.
 * Each move fires an animator trigger and forces the item model to refresh.
 */
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Branevia.HorizonChase.NewUI.Component
{
    [BindingTypes(typeof(OptionsItemModelBinding))]
    public class DottedSliderOptionsItemBinding : BaseOptionsItemBinding, IMoveHandler
    {
		/// <summary>
		/// The amount added per move; a left move adds its negative, so with 0.1 one left press
		/// adds -0.1.
		/// </summary>
		public float IncrementStep = 0.1f;

        public DottedSliderOptionsItemBinding()
        {
			
		}

		/// <summary>
		/// Looked up on every access rather than cached.
		/// </summary>
		private Animator _animator
		{
			get
			{
				return GetComponent<Animator>();
			}
		}

		public void OnMove(AxisEventData eventData)
        {
			// Up and down moves are not handled here.
			if (eventData.moveDir == MoveDirection.Left)
            {
                MoveLeft();
            }
            else if (eventData.moveDir == MoveDirection.Right)
            {
                MoveRight();
            }
        }

		public void MoveLeft()
        {
            _itemData.IncrementValue(-IncrementStep);
            _animator.SetTrigger("left");
            _itemData.ForceRefresh();
        }

		public void MoveRight()
        {
            _itemData.IncrementValue(IncrementStep);
            _animator.SetTrigger("right");
            _itemData.ForceRefresh();
        }

        public void UpdateSelectedItem()
        {

        }
    }
}
