/*
 * Invokes an Action with zero to three arguments only when the delegate is non-null, so callers
 * can raise optional callbacks without their own null check. A null delegate does nothing.
 */
using System;

public static class ActionExtensionMethods
{
    public static void SafeCall( this Action p_action )
    {
        if (p_action != null) p_action();
    }
    
    public static void SafeCall<T>( this Action<T> p_action, T p_parameter  )
    {
        if (p_action != null) p_action(p_parameter);
    }
    
    public static void SafeCall<T,U>( this Action<T,U> p_action, T p_parameter1, U p_parameter2 )
    {
        if (p_action != null) p_action(p_parameter1, p_parameter2);
    }
    
    public static void SafeCall<T,U,V>( this Action<T,U,V> p_action, T p_parameter1, U p_parameter2, V p_paramenter3 )
    {
        if (p_action != null) p_action(p_parameter1, p_parameter2, p_paramenter3);
    }
}
