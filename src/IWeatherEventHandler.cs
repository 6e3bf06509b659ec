/// <summary>
/// Starts or stops rain and snow, each over a given transition duration.
/// </summary>
public interface IWeatherEventHandler
{
	void StartRain(float p_transitionDuration);
	void StopRain(float p_transitionDuration);
	void StartSnow(float p_transitionDuration);
	void StopSnow(float p_transitionDuration);
}
