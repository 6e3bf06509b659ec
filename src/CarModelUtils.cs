using UnityEngine;

public static class CarModelUtils
{
	/// <summary>
	/// Steps the gear curve at 0.01 intervals until curve times max speed reaches 100 kph. The time
	/// is then the curve position times (0-to-max time plus upgrade). For a curve reaching 0.5 at 0.3,
	/// max 200 and 10 s, the result is 3. It returns -1 if 100 kph is never reached.
	/// </summary>
	public static float GetZeroTo100( CarModel p_model, AnimationCurve p_gearCurve, float p_upgradeValue = 0 )
	{
		if (p_gearCurve == null)
		{
            // Throws if no ResourceMapper exists in the scene.
            var mapper = Object.FindObjectOfType<ResourceMapper>();
            p_gearCurve = mapper.BasePlayerData.GearCurve;
		}

		float zeroTo100 = -1;
		for(float i = 0; i <= 1.0f; i += 0.01f )
		{
			//-- first check the speed of the car at the current gear eval point. If the speed is above the minMaxSpeed, evaluate the 100kph time
			float temp = p_gearCurve.Evaluate(i);
			float speedInKph = temp * p_model.MaxSpeedInKPH;
			
			if ( speedInKph >= 100f )
			{
				zeroTo100 = i * ( p_model.ZeroToMaxSpeedInSeconds + p_upgradeValue );
				break;
			}
		}
		
		return zeroTo100;
	}
}
