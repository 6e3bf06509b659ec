/*
 * Holds the bindable state of one profile card on the PC login screen: name, picture, color, and
 * the highlight and button states for selecting, editing and deleting. SetUser fills the card from
 * a PcInputUser, or treats null as a new-profile slot. SetState derives every flag and button
 * state from one login state and stores that state. SetHighlight can then re-run it with only the
 * highlight changed. A Submit press in SetState also briefly animates the matching delete button.
 */
using UnityEngine.UI;
using UnityEngine;
using Branevia.UI.MVVM;
using Branevia.HorizonChase.Input.Platform.Pc;
using Branevia.HorizonChase.Model.Game;
using Branevia.HorizonChase.Input.Model;
using Branevia.Util;

namespace Branevia.HorizonChase.NewUI.ViewModel
{
    public class UserLoginUserViewModel : Branevia.UI.MVVM.ViewModel
    {
		public PropertyBinding<string> Name;
		public PropertyBinding<Texture2D> Picture;
		public PropertyBinding<InputButton> ConfirmButton;

		public PropertyBinding<bool> IsColorBlue;
		public PropertyBinding<bool> IsColorRed;
		public PropertyBinding<bool> IsColorGreen;
		public PropertyBinding<bool> IsColorPurple;
		public PropertyBinding<bool> IsNewProfile;
		public PropertyBinding<bool> IsHighlighted;
		public PropertyBinding<bool> CanEdit;
		public PropertyBinding<bool> CanDelete;

		public PropertyBinding<bool> IsSelected;
		public PropertyBinding<bool> IsDeselected;
		public PropertyBinding<bool> IsEditing;
		public PropertyBinding<bool> IsDeleting;

		public PropertyBinding<EProfileButtonState> EditButton;
		public PropertyBinding<EProfileButtonState> DeleteButton;
		public PropertyBinding<EProfileButtonState> DeleteConfirmButton;
		public PropertyBinding<EProfileButtonState> DeleteCancelButton;

		public float PressAnimationDelay = 0.27f;

        public PcInputUser User { get; private set; }
		/// <summary>
		/// Searches the child hierarchy on every access instead of caching the result.
		/// </summary>
		public InputField InputField { get { return this.GetComponentInChildren<InputField>(); } }

		public void RefreshNameAndPicture()
		{
			this.Name.Value = this.User.Name;
			this.Picture.Value = this.User.Picture;
		}

		public void SetUser(PcInputUser user)
		{
			this.User = user;
			// The null branch leaves CanEdit and CanDelete alone, so they keep whatever an earlier
			// user set.
			if (user == null)
			{
				this.Name.Value = LocalizationManager.GetNewProfileName();
				this.Picture.Value = null;
				this.IsNewProfile.Value = true;
			}
			else
			{
				// Name and Picture are cleared before being set, so bound views see null first
				// even when the same user is set again.
				this.CanEdit.Value = this.CanDelete.Value = !user.IsSteamUser;
				this.Name.Value = null;
				this.Picture.Value = null;
				this.Name.Value = this.User.Name;
				this.Picture.Value = this.User.Picture;
				this.IsNewProfile.Value = false;
			}
		}

		private void Update()
		{
			// Copies the picture once it appears on the user. After the binding holds a value,
			// copying stops, so a later change to User.Picture is not picked up here.
			if (this.User != null && this.User.Picture != null && this.Picture.Value == null)
			{
				this.Picture.Value = this.User.Picture;
			}
		}

		public void SetSubmitAction(InControl.BindingSource action)
		{
			this.ConfirmButton.Value = new InputButton(action);
		}

		public void SetHighlight(bool isHighlighted)
		{
			this.SetState(_currentState, isHighlighted, EMenuAction.None);
		}

		public void SetState(EUserLoginState state, bool isHighlighted, EMenuAction pressedButton = EMenuAction.None)
		{
			this._currentState = state;
			this.IsHighlighted.Value = isHighlighted;
			if (!isHighlighted)
			{
				this.IsSelected.Value = false;
				this.IsDeselected.Value = false;
				this.IsEditing.Value = false;
				this.IsDeleting.Value = false;
			}
			else
			{
				// Relies on enum order, so every state at or after PlayerSelected or EditSelected sets
				// that flag.
				this.IsSelected.Value = state >= EUserLoginState.PlayerSelected;
				this.IsDeselected.Value = state >= EUserLoginState.EditSelected;
				this.IsEditing.Value = state == EUserLoginState.EditPlayer || state == EUserLoginState.CreatingNewPlayer;
				this.IsDeleting.Value = state == EUserLoginState.DeleteConfirmSelected || state == EUserLoginState.DeleteCancelSelected;

				// Example: state EditPlayer makes EditButton Active, since that is its active
				// state, and leaves the three delete buttons Normal. State DeleteSelected makes
				// DeleteButton Highlighted and the rest Normal.
				this.UpdateButton(state, this.EditButton, EUserLoginState.EditSelected, EUserLoginState.EditPlayer);
				this.UpdateButton(state, this.DeleteButton, EUserLoginState.DeleteSelected);
				this.UpdateButton(state, this.DeleteConfirmButton, EUserLoginState.DeleteConfirmSelected);
				this.UpdateButton(state, this.DeleteCancelButton, EUserLoginState.DeleteCancelSelected);

				// Only the three delete states react to Submit. In each, the button that was just
				// set to Highlighted above is switched to Active.
				if (pressedButton == EMenuAction.Submit)
				{
					switch (this._currentState)
					{
						case EUserLoginState.DeleteSelected:
							this.PressButton(this.DeleteButton);
							break;
						case EUserLoginState.DeleteConfirmSelected:
							this.PressButton(this.DeleteConfirmButton);
							break;
						case EUserLoginState.DeleteCancelSelected:
							this.PressButton(this.DeleteCancelButton);
							break;
					}
				}
			}
		}

		private void UpdateButton(EUserLoginState currentState, PropertyBinding<EProfileButtonState> button, EUserLoginState highlightedState, EUserLoginState activeState = EUserLoginState.Invalid)
		{
			// With the Invalid default, a button that has no active state can only be Highlighted
			// or Normal.
			if (currentState == highlightedState)
			{
				button.Value = EProfileButtonState.Highlighted;
			}
			else if (currentState == activeState && activeState != EUserLoginState.Invalid)
			{
				button.Value = EProfileButtonState.Active;
			}
			else
			{
				button.Value = EProfileButtonState.Normal;
			}
		}

		private void PressButton(PropertyBinding<EProfileButtonState> button)
		{
			button.Value = EProfileButtonState.Active;
			// After PressAnimationDelay seconds (0.27 by default), the button shows Normal even if
			// the state still points at it, until the next SetState call.
			EventProxy.InvokeLater(this.PressAnimationDelay, () => button.Value = EProfileButtonState.Normal, false);
		}

		public void SetColor(EPlayerColor color)
		{
			// Unlike the device card, this one has no white flag, so None or any other color
			// leaves all four flags false.
			this.IsColorBlue.Value = (color == EPlayerColor.Blue);
			this.IsColorRed.Value = (color == EPlayerColor.Red);
			this.IsColorGreen.Value = (color == EPlayerColor.Green);
			this.IsColorPurple.Value = (color == EPlayerColor.Pink);
		}

		public void SetAvatarId(int avatarId)
		{
			// Replaces only the bound picture, not User.Picture. Update leaves it alone as long as
			// the loaded avatar is not null.
			this.Picture.Value = PcInputUser.LoadAvatar(avatarId);
		}

		/// <summary>
		/// Starts at the enum's default value, which SetHighlight reuses if it runs before any
		/// SetState call.
		/// </summary>
		private EUserLoginState _currentState;
    }
}
