/// <summary>
/// Kinds of collision rollback; the values match BaseCar's collision types (left, right, front).
/// </summary>
public class PhysicsEventHandler
{
    public enum ServerMessageDecisionType
    {
        PRED_BACK_LATERAL,
        ROAD_BACK_LATERAL,
        PRED_BACK_COLLISION
    }
}
