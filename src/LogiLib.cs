using System.Runtime.InteropServices;

#pragma warning disable 1591

/// <summary>
/// Effect ID
/// </summary>
public static class LogiEffectId
{
    /// <summary>
    /// Sentinel that marks an effect that was not created or is no longer valid.
    /// </summary>
    public const int Invalid = -1;
}

/// <summary>
/// Object used by Logitech FFB Sdk  
/// This struct must set StructLayout.Pack set to 1
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LogiWheelData
{
    public ulong Timestamp;
    public short SteeringWheel;
    public ushort AcceleratorPedal;
    public ushort BrakePedal;
    public ushort ClutchPedal;
    public byte Gear;
    public ulong Buttons;
    public ulong AdditionalButtons;
    public uint AdditionalFeatures;
}

/// <summary>
/// This object is a placeholder for one of the effect structures, but
/// isn't actually C# readable by Logi/FFBEngine because it doesn't know
/// how to represent the C union
/// </summary>
[StructLayout(LayoutKind.Explicit, Pack = 1)]
public struct LogiForceEffect
{
    [FieldOffset(0)]
    public byte Type;

    /// <summary>
    /// Offset 1 follows the one-byte Type; with Pack = 1 there is no padding.
    /// </summary>
    [FieldOffset(1)]
    public uint Duration;

    [FieldOffset(5)]
    public uint StartDelay;

    [FieldOffset(9)]
    public byte ForceUpdate;

    /// <summary>
    /// All four parameter structs share this offset, so writing one overwrites the others.
    /// </summary>
    [FieldOffset(10)]
    public LogiConstantForceParams Constant;

    [FieldOffset(10)]
    public LogiRampForceParams Ramp;

    [FieldOffset(10)]
    public LogiPeriodicForceParams Periodic;

    [FieldOffset(10)]
    public LogiConditionForceParams Condition;
};

/// <summary>
/// Important e.g. Effect Type. These are equivalnt to the defines in the FFBEngine C header
/// </summary>
public static class LogiForceEffectType
{
    public const byte Constant = 0;

    public const byte Ramp = 1;

    public const byte Sine = 2;

    public const byte Square = 3;

    public const byte Triangle = 4;
    
    public const byte SawtoothUp = 5;
    
    public const byte SawtoothDown = 6;

    public const byte Spring = 7;
    
    public const byte Damper = 8;
}

/// <summary>
/// Macros for use in various places in LogiForceEffect
/// </summary>
public static class LogiMagnitude
{
    public const uint Max = 255;
}

public static class LogiForceEffectDuration
{
    /// <summary>
    /// All bits set, 4294967295, is read as no end time.
    /// </summary>
    public const uint Infinite = 0xffffffff;
}

/// <summary>
/// Envelope structure for use in effects
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LogiEnvelopeParams
{
    public uint AttackTime;
    public uint AttackLevel;
    public uint FadeTime;
    public uint FadeLevel;
};

/// <summary>
/// Force structure for use by logiControllerPlayConstantForce(), or any Logi Force Effect...
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LogiConstantForceParams
    {
    public int Magnitude;
    public uint Direction;
    public LogiEnvelopeParams Envelope;
}

/// <summary>
/// Force structure for use by logiControllerPlayConstantForce(), or any Logi Force Effect...
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LogiRampForceParams
{
    public int MagnitudeStart;
    public int MagnitudeEnd;
    public uint Direction;
}

/// <summary>
/// Force structure for use by logiControllerPlayConstantForce(), or any Logi Force Effect...
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LogiPeriodicForceParams
{
    public uint Magnitude;
    public uint Direction;
    public uint Period;
    public uint Phase;
    public int Offset;
    public LogiEnvelopeParams Envelope;
};

/// <summary>
/// General purpose condition structure for use in various effects
/// for Logitech FFB SDK 
/// This struct must set StructLayout.Pack set to 1
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct LogiConditionForceParams
{
    public int Offset;
    public uint Deadband;
    public uint SaturationNeg;
    public uint SaturationPos;
    public int CoefficientNeg;
    public int CoefficientPos;
};
