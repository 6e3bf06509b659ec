/*
 * Options row that steps through discrete choices. Left and right moves fire an animator trigger
 * and ask the model for the previous or next option, unless _isAnimating is set.
 */
using Branevia.HorizonChase.NewUI.ModelBinding;
using Branevia.UI.MVVM.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Component
{
    [BindingTypes(typeof(OptionsItemModelBinding))]
    public class LeftRightOptionsItemBinding : BaseOptionsItemBinding, IMoveHandler
    {
        /// <summary>
        /// While true, MoveLeft and MoveRight do nothing; UpdateSelectedItem clears it.
        /// </summary>
        private bool _isAnimating;

        public LeftRightOptionsItemBinding()
        {
		}

		private Animator _animator
        {
            get
            {
                return GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Clears the move block and forces the item model to refresh.
        /// </summary>
        public void UpdateSelectedItem()
        {
            _isAnimating = false;
            _itemData.ForceRefresh();
        }

        public void OnMove(AxisEventData eventData)
        {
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
            if (_isAnimating)
            {
                return;
            }

            // The trigger fires before the selection changes in the model.
            _animator.SetTrigger("left");
            _itemData.SelectPrevious();
        }

        public void MoveRight()
        {
            if (_isAnimating)
            {
                return;
            }

            _animator.SetTrigger("right");
            _itemData.SelectNext();
        }
    }
}
