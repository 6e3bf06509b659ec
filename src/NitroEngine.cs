using UnityEngine;

/// <summary>
/// Extra speed while the nitro is on: it builds up to the nitro's top speed and, once the nitro is
/// off, settles back to zero at the stabilization speed. CarEngine adds it to the base speed.
/// </summary>
public class NitroEngine : Engine
{
    public NitroEngine(CarEngine p_owner)
    {
        Owner = p_owner;
    }

    public CarEngine Owner { get; private set; }

    public void Nitro(bool p_on)
    {
        IsAccelerating = p_on;
    }
}
