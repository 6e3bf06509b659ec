using System;
using System.Runtime.InteropServices;

public static class LogiWheel
{
    /// <summary>
    /// This is passed as the version argument to Init.
    /// </summary>
    public const int LibVersion = 65552; /*wheelLibProductVersion*/

    /// <summary>
    /// These are the native return codes. Every failure has the high bit set, and nothing other
    /// than Success means success.
    /// </summary>
    public enum EErrorCode : uint
    {
        Success = 0x00000000,
        Error = 0x80000000,
        InvalidParameter = 0x80000001,
        AlreadyInitialized = 0x80000002,
        NotInitialized = 0x80000003,
        DeviceNotFound = 0x80000004,
        InvalidVersion = 0x80000005,
        OutOfMemory = 0x80000006,
        NotSupported = 0x80000007,
    }

    public enum EWheelFeatures
    {
        ShifterConnected = 0x00000001,
    }

    /// <summary>
    /// These are bit masks tested against LogiWheelData.Buttons, and several can be set at once.
    /// </summary>
    [Flags]
    public enum EStandardButton : ulong
    {
        L3 = 0x00000002,
        R3 = 0x00000004,
        Options = 0x00000008,
        Up = 0x00000010,
        Right = 0x00000020,
        Down = 0x00000040,
        Left = 0x00000080,
        L2 = 0x00000100,
        R2 = 0x00000200,
        L1 = 0x00000400,
        R1 = 0x00000800,
        Triangle = 0x00001000,
        Circle = 0x00002000,
        Cross = 0x00004000,
        Square = 0x00008000,
        TouchPad = 0x00100000,
        Intercepted = 0X80000000
    }

    /// <summary>
    /// These are bit masks tested against LogiWheelData.AdditionalButtons.
    /// </summary>
    [Flags]
    public enum EAdditionalButton : ulong
    {
        RockerPlus = 0x00000001,
        RockerMinus = 0x00000002,
        DialLeft = 0x00000004,
        DialRight = 0x00000008,
        DialEnter = 0x00000010,
        L4 = 0x00000020,
        R4 = 0x00000040,
        L5 = 0x00000080,
        R5 = 0x00000100,
        Horn = 0x00000200,
        ShifterForward = 0x00000400,
        ShifterBackward = 0x00000800
    }

    /// <summary>
    /// Each LED is one bit, and All is their union: 0x01|0x02|0x04|0x08|0x10 = 0x1F.
    /// </summary>
    [Flags]
    public enum ELedId : byte
    {
        None = 0x00,
        All = 0x1F,
        Green1 = 0x01,
        Green2 = 0x02,
        Yellow1 = 0x04,
        Yellow2 = 0x08,
        Red = 0x10
    }

    /// <summary>
    /// The native library is resolved on the first call. If it is absent, that call throws
    /// DllNotFoundException.
    /// </summary>
    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelInit(int version);
    /// <summary>
    /// The wrappers return native codes unchanged and never throw on failure, so callers must check
    /// the result.
    /// </summary>
    public static EErrorCode Init(int version)
    {
        return logiWheelInit(version);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelDeInit();
    public static EErrorCode DeInit()
    {
        return logiWheelDeInit();
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelRead(ref LogiWheelData data, int num, ref int count);
    public static EErrorCode Read(ref LogiWheelData data, int num, ref int count)
    {
        return logiWheelRead(ref data, num, ref count);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelReadState(ref LogiWheelData data);
    public static EErrorCode ReadState(ref LogiWheelData data)
    {
        return logiWheelReadState(ref data);
    }

    /// <summary>
    /// Boolean and bool are the same type. By default it marshals as a 4-byte BOOL.
    /// </summary>
    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelEnableMultiturn(Boolean enable);
    public static EErrorCode EnableMultiturn(bool enable)
    {
        return logiWheelEnableMultiturn(enable);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelSetWheelRange(int range, bool enableSoftWalls);
    public static EErrorCode SetWheelRange(int range, bool enableSoftWalls)
    {
        return logiWheelSetWheelRange(range, enableSoftWalls);
    }
    
    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelEnableDefaultSpring(Boolean enable);
    public static EErrorCode EnableDefaultSpring(bool enable)
    {
        return logiWheelEnableDefaultSpring(enable);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelSetRpmLeds(byte leds);
    /// <summary>
    /// Any combination of LED bits is passed through as one byte.
    /// </summary>
    public static EErrorCode SetRpmLeds(ELedId leds)
    {
        return logiWheelSetRpmLeds((byte)leds);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelDownloadForceEffect(ref int effectId, ref LogiForceEffect forceEffect);
    /// <summary>
    /// effectId is passed by reference and afterwards holds the id used by the start, update, stop
    /// and destroy calls.
    /// </summary>
    public static EErrorCode DownloadForceEffect(ref int effectId, ref LogiForceEffect forceEffect)
    {
        return logiWheelDownloadForceEffect(ref effectId, ref forceEffect);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelUpdateForceEffect(int effectId, ref LogiForceEffect forceEffect);
    public static EErrorCode UpdateForceEffect(int effectId, ref LogiForceEffect forceEffect)
    {
        return logiWheelUpdateForceEffect(effectId, ref forceEffect);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelStartForceEffect(int effectId);
    public static EErrorCode StartForceEffect(int effectId)
    {
        return logiWheelStartForceEffect(effectId);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelStopForceEffect(int effectId);
    public static EErrorCode StopForceEffect(int effectId)
    {
        return logiWheelStopForceEffect(effectId);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelStopAllForceEffects();
    public static EErrorCode StopAllForceEffects()
    {
        return logiWheelStopAllForceEffects();
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelDestroyForceEffect(int effectId);
    public static EErrorCode DestroyForceEffect(int effectId)
    {
        return logiWheelDestroyForceEffect(effectId);
    }

    [DllImport("logiWheel")]
    static extern EErrorCode logiWheelDestroyAllForceEffects();
    public static EErrorCode DestroyAllForceEffects()
    {
        return logiWheelDestroyAllForceEffects();
    }
}
