// Stand-in for InControl's InControlInputModule (InControl library): UI navigation from the active device or the given actions.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InControl
{
	/// <summary>
	/// Sends move (with repeat while held), submit and cancel to the selected object. Without SubmitAction/CancelAction/MoveAction it reads
	/// Action1/Action2 and the d-pad or left stick of InputManager.ActiveDevice. CanSendSubmitEvent/CanSendCancelEvent may veto a press.
	/// </summary>
	public class InControlInputModule : PointerInputModule
	{
		public float analogMoveThreshold = 0.5f;
		public float moveRepeatFirstDuration = 0.8f;
		public float moveRepeatDelayDuration = 0.1f;
		public bool allowMouseInput = true;
		public bool focusOnMouseHover;

		public PlayerAction SubmitAction { get; set; }
		public PlayerAction CancelAction { get; set; }
		public PlayerTwoAxisAction MoveAction { get; set; }
		public Func<bool> CanSendSubmitEvent;
		public Func<bool> CanSendCancelEvent;

		Vector2 lastVector;
		float nextMoveTime;

		static InputDevice Device => InputManager.ActiveDevice;
		bool SubmitWasPressed => SubmitAction != null ? SubmitAction.WasPressed : Device.Action1.WasPressed;
		bool CancelWasPressed => CancelAction != null ? CancelAction.WasPressed : Device.Action2.WasPressed;

		Vector2 MoveVector
		{
			get
			{
				float x, y;
				if (MoveAction != null) { x = MoveAction.X; y = MoveAction.Y; }
				else
				{
					x = Math.Abs(Device.DPad.X) > Math.Abs(Device.LeftStick.X) ? Device.DPad.X : Device.LeftStick.X;
					y = Math.Abs(Device.DPad.Y) > Math.Abs(Device.LeftStick.Y) ? Device.DPad.Y : Device.LeftStick.Y;
				}
				return new Vector2(Math.Abs(x) < analogMoveThreshold ? 0f : Math.Sign(x), Math.Abs(y) < analogMoveThreshold ? 0f : Math.Sign(y));
			}
		}

		/// <summary>
		/// Only move, submit and cancel are sent, and allowMouseInput and focusOnMouseHover are
		/// never read, whereas InControl's module also passes mouse events on.
		/// </summary>
		public override void Process()
		{
			var system = eventSystem;
			if (system == null || !system.sendNavigationEvents) return;
			if (!SendMoveEvent(system)) SendButtonEvents(system);
		}

		bool SendMoveEvent(EventSystem system)
		{
			var vector = MoveVector;
			var last = lastVector;
			lastVector = vector;
			if (vector.x == 0f && vector.y == 0f) return false;
			var now = Time.unscaledTime;
			var fresh = vector.x != last.x || vector.y != last.y;
			if (!fresh && now < nextMoveTime) return false;
			nextMoveTime = now + (fresh ? moveRepeatFirstDuration : moveRepeatDelayDuration);
			var data = GetAxisEventData(vector.x, vector.y, 0.5f);
			if (data.moveDir == MoveDirection.None) return false;
			if (system.currentSelectedGameObject == null) system.SetSelectedGameObject(system.firstSelectedGameObject, GetBaseEventData());
			else ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.moveHandler);
			return data.used;
		}

		void SendButtonEvents(EventSystem system)
		{
			if (system.currentSelectedGameObject == null) return;
			var data = GetBaseEventData();
			if (SubmitWasPressed && (CanSendSubmitEvent == null || CanSendSubmitEvent()))
				ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
			if (CancelWasPressed && system.currentSelectedGameObject != null && (CanSendCancelEvent == null || CanSendCancelEvent()))
				ExecuteEvents.Execute(system.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
		}
	}
}
