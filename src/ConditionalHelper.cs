/*
 * Models build symbols as runtime flags that code can test with ordinary if statements. Each
 * Define starts false. It is switched on by swapping its static field for a new instance marked
 * true. The setters that do this carry [Conditional], so their calls compile away unless the
 * matching symbol is defined. Before the first scene loads, the initializer runs the standalone
 * setter. After that, ReturnByDefine and ReturnByStandalonePlat pick one of several values by
 * checking the flags in a fixed order.
 */
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// An immutable pair of a symbol name and whether the symbol was on in this build; the flag never
/// changes after construction, so enabling a symbol means replacing the instance.
/// </summary>
public class Define
{
    private readonly bool _defined;
    
    public string Name { get; private set; }
    
    public Define(string name, bool defined)
    {
        Name = name;
        _defined = defined;
    }
    

    /// <summary>
    /// Lets a Define be passed where a string is expected; a null Define converts to null rather
    /// than throwing.
    /// </summary>
    public static implicit operator string(Define plat)
    {
        return plat?.Name;
    }

    public bool IsDefined()
    {
        return _defined;
    }

    //Standalone platform defines
    public static Define IS_STEAM = new Define("IS_STEAM", false);
    public static Define IS_DISCORD = new Define("IS_DICORD", false);
    public static Define IS_EPIC = new Define("IS_EPIC", false);
    
    //Consoles
    public static Define UNITY_PS4 = new Define("UNITY_PS4", false);
    public static Define UNITY_XBOXONE = new Define("UNITY_XBOXONE", false);
    public static Define UNITY_SWITCH = new Define("UNITY_SWITCH", false);
    public static Define UNITY_STANDALONE = new Define("UNITY_STANDALONE", false);
    
    //Custom defines
    public static Define NO_PLAYGROUND = new Define("NO_PLAYGROUND", false);
    public static Define USE_DEBUG_SEASON = new Define("USE_DEBUG_SEASON", false);
    public static Define NO_ANAL_LOG = new Define("NO_ANAL_LOG", false);
    public static Define DEVELOPMENT_BUILD = new Define("DEVELOPMENT_BUILD", false);
    public static Define SKIP_LOC_REFRESH = new Define("SKIP_LOC_REFRESH", false);
    public static Define LIVE_TRIALS_DEV = new Define("LIVE_TRIALS_DEV", false);
    public static Define USE_STEAM_SAVE = new Define("USE_STEAM_SAVE", false);
    public static Define UNITY_EDITOR = new Define("UNITY_EDITOR", false);
    public static Define ENABLE_SEASON_SELECTION = new Define("ENABLE_SEASON_SELECTION", false);
    public static Define DISABLE_SWITCH_LEADERBOARD = new Define(DISABLE_SWITCH_LEADERBOARD, false);
    public static Define USE_TESTING_WHATISNEW = new Define(USE_TESTING_WHATISNEW, false);
    public static Define SWITCH_PHYSICAL = new Define("SWITCH_PHYSICAL", false);
    public static Define PS4_SEA_DELUXE_EDITION = new Define("PS4_SEA_DELUXE_EDITION", false);
}

public static class ConditionalHelper
{
    /// <summary>
    /// Runs once before the first scene loads; only the standalone setter is called here, and that
    /// call exists in the build only when UNITY_STANDALONE is defined.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void InitializeConditionalHelper()
    {
        SetUNITY_STANDALONE();
    }

    /// <summary>
    /// Throws NullReferenceException for a null define, since it calls the instance method
    /// directly.
    /// </summary>
    public static bool IsDefined(Define define)
    {
        return define.IsDefined();
    }

    /// <summary>
    /// Checks the flags in a fixed order: standalone, PS4, Switch, then Xbox One. If both UNITY_PS4
    /// and UNITY_SWITCH are on, the ps4 argument is returned; with none on, it falls back to
    /// standalone.
    /// </summary>
    public static T ReturnByDefine<T>(T standalone, T ps4, T nintendoSwitch, T xboxOne)
    {

        if (IsDefined(Define.UNITY_STANDALONE))
        {
            return standalone;
        }

        if (IsDefined(Define.UNITY_PS4))
        {
            return ps4;
        }
        
        if (IsDefined(Define.UNITY_SWITCH))
        {
            return nintendoSwitch;
        }
        
        if (IsDefined(Define.UNITY_XBOXONE))
        {
            return xboxOne;
        }

        return standalone;
    }
    
    /// <summary>
    /// Same pattern for desktop stores: Steam first, then Discord, then Epic, and Steam again when
    /// no flag is on.
    /// </summary>
    public static T ReturnByStandalonePlat<T>(T steam, T discord, T epic)
    {

        if (IsDefined(Define.IS_STEAM))
        {
            return steam;
        }

        if (IsDefined(Define.IS_DISCORD))
        {
            return discord;
        }
        
        if (IsDefined(Define.IS_EPIC))
        {
            return epic;
        }

        return steam;
    }
    
    /// <summary>
    /// Takes the static field by reference and stores a new true instance with the same name, so
    /// code that kept the old object still sees false.
    /// </summary>
    static void EnableDefine(ref Define define)
    {
        define = new Define(define.Name, true);
    }

    /// <summary>
    /// The Conditional attribute strips every call to this setter at compile time unless
    /// PS4_SEA_DELUXE_EDITION is defined where it is called, which is how the flag mirrors the
    /// build symbol.
    /// </summary>
    [Conditional("PS4_SEA_DELUXE_EDITION")]
    static void SetPS4_SEA_DELUXE_EDITION()
    {
        EnableDefine(ref Define.PS4_SEA_DELUXE_EDITION);
    }
    
    [Conditional("SWITCH_PHYSICAL")]
    static void SetSWITCH_PHYSICAL()
    {
        EnableDefine(ref Define.SWITCH_PHYSICAL);
    }
    
    [Conditional("USE_TESTING_WHATISNEW")]
    static void SetUSE_TESTING_WHATISNEW()
    {
        EnableDefine(ref Define.USE_TESTING_WHATISNEW);
    }
    
    [Conditional("DISABLE_SWITCH_LEADERBOARD")]
    static void SetDISABLE_SWITCH_LEADERBOARD()
    {
        EnableDefine(ref Define.DISABLE_SWITCH_LEADERBOARD);
    }
    
    [Conditional("ENABLE_SEASON_SELECTION")]
    static void SetENABLE_SEASON_SELECTION()
    {
        EnableDefine(ref Define.ENABLE_SEASON_SELECTION);
    }
    
    [Conditional("UNITY_EDITOR")]
    static void SetUNITY_EDITOR()
    {
        EnableDefine(ref Define.UNITY_EDITOR);
    }
    
    [Conditional("USE_STEAM_SAVE")]
    static void SetUSE_STEAM_SAVE()
    {
        EnableDefine(ref Define.USE_STEAM_SAVE);
    }
    

    [Conditional("SKIP_LOC_REFRESH")]
    static void SetSKIP_LOC_REFRESH()
    {
        // Builds the replacement directly with the literal name, which has the same effect as
        // EnableDefine.
        Define.SKIP_LOC_REFRESH = new Define("SKIP_LOC_REFRESH", true);
    }

    [Conditional("DEVELOPMENT_BUILD")]
    static void SetDEVELOPMENT_BUILD()
    {
        Define.DEVELOPMENT_BUILD = new Define("DEVELOPMENT_BUILD", true);
    }
    
    [Conditional("LIVE_TRIALS_DEV")]
    static void SetLIVE_TRIALS_DEV()
    {
        Define.LIVE_TRIALS_DEV = new Define("LIVE_TRIALS_DEV", true);
    }

    [Conditional("NO_ANAL_LOG")]
    static void SetNO_ANAL_LOG()
    {
        Define.NO_ANAL_LOG = new Define("NO_ANAL_LOG", true);
    }

    [Conditional("USE_DEBUG_SEASON")]
    static void SetUSE_DEBUG_SEASON()
    {
        Define.USE_DEBUG_SEASON = new Define("USE_DEBUG_SEASON", true);
    }
    
    [Conditional("NO_PLAYGROUND")]
    static void SetNO_PLAYGROUND()
    {
        Define.NO_PLAYGROUND = new Define("NO_PLAYGROUND", true);
    }
    
    //Standalone platform defines
    [Conditional("IS_STEAM")]
    static void SetIS_STEAM()
    {
        Define.IS_STEAM = new Define("IS_STEAM", true);
    }
    [Conditional("IS_DICORD")]
    static void SetIS_DISCORD()
    {
        Define.IS_DISCORD = new Define("IS_DICORD", true);
    }
    [Conditional("IS_DICORD")]
    static void SetIS_EPIC()
    {
        Define.IS_EPIC = new Define("IS_EPIC", true);
    }

    
    //Consoles
    [Conditional("UNITY_PS4")]
    static void SetUNITY_PS4()
    {
        Define.UNITY_PS4 = new Define("UNITY_PS4", true);
    }
    [Conditional("UNITY_XBOXONE")]
    static void SetUNITY_XBOXONE()
    {
        Define.UNITY_XBOXONE = new Define("UNITY_XBOXONE", true);
    }
    [Conditional("UNITY_SWITCH")]
    static void SetUNITY_SWITCH()
    {
        Define.UNITY_SWITCH = new Define("UNITY_SWITCH", true);
    }
    /// <summary>
    /// Called from the initializer, so in builds with UNITY_STANDALONE defined, ReturnByDefine
    /// returns its standalone argument.
    /// </summary>
    [Conditional("UNITY_STANDALONE")]
    static void SetUNITY_STANDALONE()
    {
        Define.UNITY_STANDALONE = new Define("UNITY_STANDALONE", true);
    }
    
}
