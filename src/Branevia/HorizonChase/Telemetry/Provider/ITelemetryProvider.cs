/*
 * Telemetry sink contract: Initialize and SubmitEvent each return a bool, and Shutdown returns
 * nothing.
 */
using Branevia.HorizonChase.Telemetry.Model;

namespace Branevia.HorizonChase.Telemetry.Provider
{
    public interface ITelemetryProvider
    {
        bool Initialize();

        bool SubmitEvent(TelemetryEvent p_evt);

        void Shutdown();
    }
}
