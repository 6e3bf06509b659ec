using System.Collections.Generic;
using Branevia.HorizonChase.Telemetry.Model;
using Branevia.HorizonChase.Telemetry.Provider;

namespace Branevia.HorizonChase.Services
{
	/// <summary>
	/// Hands each telemetry event to the providers. The game's one provider posts events to the
	/// telemetry server; it starts with the first event.
	/// </summary>
	public static class TelemetryService
	{
		private static List<ITelemetryProvider> s_providers;

		/// <summary> True if a provider accepted the event. </summary>
		public static bool SubmitEvent(TelemetryEvent p_evt)
		{
			if (s_providers == null)
			{
				s_providers = new List<ITelemetryProvider>();
				ITelemetryProvider provider = new HttpTelemetryProvider();
				if (provider.Initialize())
				{
					s_providers.Add(provider);
				}
			}

			bool accepted = false;
			foreach (ITelemetryProvider provider in s_providers)
			{
				accepted |= provider.SubmitEvent(p_evt);
			}
			return accepted;
		}
	}
}
