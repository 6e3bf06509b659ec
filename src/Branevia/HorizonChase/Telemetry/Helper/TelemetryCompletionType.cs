/*
 * Completion grades for telemetry; Invalid is zero, so a default-initialized value reads as
 * Invalid.
 */
namespace Branevia.HorizonChase.Telemetry.Helper
{
    public enum TelemetryCompletionType
    { 
        Invalid = 0,
        Completed = 1,
        CompletedGold = 2,
        CompletedPro = 3
    }
}
