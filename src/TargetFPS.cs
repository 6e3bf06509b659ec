using UnityEngine;

public class TargetFPS : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        // Fixed at 60; Unity may ignore this while vSync is on.
        Application.targetFrameRate = 60;
    }
}
