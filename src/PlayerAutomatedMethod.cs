/// <summary>
/// Names two automated movement methods: STRAIGHT (0) and COSINE (1).
/// </summary>
public enum PlayerAutomatedMethod
{
    STRAIGHT,
    COSINE
}
