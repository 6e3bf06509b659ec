/*
 * Turns raw steering, accelerator and brake input into gameplay values using curves stored on a
 * singleton asset. The steering angle is divided by a maximum angle, which the user's steering
 * sensitivity picks from SensitivityToMaxAngle. The result is clamped to -1..1 and shaped by
 * SteeringWheelCurve with its sign kept.
 */
using Branevia.HorizonChase.Input.Model;
using Branevia.Pattern.Singleton;
using UnityEngine;

namespace Branevia.HorizonChase.Model.Game
{
	[CreateAssetMenu(fileName = "InputDevicesConfigData")]
	public class InputDevicesConfigData : SingletonResourceScriptableObject<InputDevicesConfigData>
	{
		private static float GetMaxAngle(IInputUser user)
		{
			return Instance.SensitivityToMaxAngle.Evaluate(user.InputMapping.SteeringWheelSensitivity);
		}

		public static float GetDirectionFromAngle(float angle, IInputUser user)
		{
			float t = Mathf.Clamp(angle / GetMaxAngle(user), -1f, 1f);
			return Mathf.Sign(t) * Instance.SteeringWheelCurve.Evaluate(Mathf.Abs(t));
		}

		public static float GetDirectionFromRawAxis(float axisValue, IInputUser user)
		{
			// Treats the axis as a fraction of half the reference rotation. With the default 600,
			// an axis of 1 is 300 degrees; with the default sensitivity 0.5 the max angle is about
			// 241.6, so any axis above roughly 0.81 saturates to full lock.
			return GetDirectionFromAngle(axisValue * Instance.DefaultSteeringWheelReferenceMaxRotation * 0.5f, user);
		}

		public static float GetAcceleratorValue(float axisValue)
		{
			return Instance.AcceleratorCurve.Evaluate(axisValue);
		}

		public static float GetBrakeValue(float axisValue)
		{
			return Instance.BrakeCurve.Evaluate(axisValue);
		}

		public static float GetAcceleratorValue(short axisValue)
		{
			// Maps the full short range (-32768 to 32767) onto 0 to 1.
			return InputDevicesConfigData.GetAcceleratorValue(((float)axisValue - short.MinValue) / 65535f);
		}

		public static float GetBrakeValue(short axisValue)
		{
			// Same mapping as the accelerator overload; a centred axis of 0 becomes 32768/65535,
			// about 0.5.
			return InputDevicesConfigData.GetBrakeValue(((float)axisValue - short.MinValue) / 65535f);
		}

		public float DefaultSteeringWheelSensitivity = 0.5f;

		public float DefaultForceFeedbackSensitivity = 0.5f;

		[Header("Raw -> Angle settings (PC)")]
		public float DefaultSteeringWheelReferenceMaxRotation = 600f;

		[Header("Curves")]
		public AnimationCurve SteeringWheelCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public AnimationCurve AcceleratorCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		public AnimationCurve BrakeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		/// <summary>
		/// With these defaults, higher sensitivity means a smaller max angle: 0.05 gives 450
		/// degrees and 1 gives 10.
		/// </summary>
		public AnimationCurve SensitivityToMaxAngle = AnimationCurve.Linear(0.05f, 450f, 1f, 10f);
	}
}
