using System.Collections.Generic;
using UnityEngine;

public static class AchievementDataHolder
{
    static Dictionary<string, AchievementType> m_cupCompletedMap;
    static Dictionary<string, AchievementType> m_cup100Map;

    static AchievementDataHolder()
    {
        m_cupCompletedMap = new Dictionary<string, AchievementType>();
        m_cup100Map = new Dictionary<string, AchievementType>();

        m_cupCompletedMap.Add("01_california", AchievementType.CaliforniaCompleted);
        m_cupCompletedMap.Add("02_chile", AchievementType.ChileCompleted);
        m_cupCompletedMap.Add("03_brazil", AchievementType.BrazilCompleted);
        m_cupCompletedMap.Add("04_south_africa", AchievementType.SouthAfricaCompleted);
        m_cupCompletedMap.Add("05_greece", AchievementType.GreeceCompleted);
        m_cupCompletedMap.Add("06_iceland", AchievementType.IcelandCompleted);
        m_cupCompletedMap.Add("07_united_arab_emirates", AchievementType.UAECompleted);
        m_cupCompletedMap.Add("08_india", AchievementType.IndiaCompleted);
        m_cupCompletedMap.Add("09_australia", AchievementType.AustraliaCompleted);
        m_cupCompletedMap.Add("10_hawaii", AchievementType.HawaiiCompleted);

        m_cup100Map.Add("01_california", AchievementType.California100);
        m_cup100Map.Add("02_chile", AchievementType.Chile100);
        m_cup100Map.Add("03_brazil", AchievementType.Brazil100);
        m_cup100Map.Add("04_south_africa", AchievementType.SouthAfrica100);
        m_cup100Map.Add("05_greece", AchievementType.Greece100);
        m_cup100Map.Add("06_iceland", AchievementType.Iceland100);
        m_cup100Map.Add("07_united_arab_emirates", AchievementType.UAE100);
        m_cup100Map.Add("08_india", AchievementType.India100);
        m_cup100Map.Add("09_australia", AchievementType.Australia100);
        m_cup100Map.Add("10_hawaii", AchievementType.Hawaii100);
    }

    public enum AchievementType
    {
        Invalid,
        CaliforniaCompleted,
        ChileCompleted,
        BrazilCompleted,
        SouthAfricaCompleted,
        GreeceCompleted,
        IcelandCompleted,
        UAECompleted,
        IndiaCompleted,
        AustraliaCompleted,
        HawaiiCompleted,
        California100,
        Chile100,
        Brazil100,
        SouthAfrica100,
        Greece100,
        Iceland100,
        UAE100,
        India100,
        Australia100,
        Hawaii100,
        OSTUnlocked,
        ExplorerUnlocked,
        RetroUnlocked,
        FullSpeedAhead,
        NotASingleScratch,
        RoomForImprovements,
    }

    public static AchievementType GetCupCompletedAchievement(string p_cupId)
    {
        AchievementType achievement;
        if(m_cupCompletedMap.TryGetValue(p_cupId, out achievement))
        {
            return achievement;
        }

        return AchievementType.Invalid;
    }

    public static AchievementType GetCup100Achievement(string p_cupId)
    {
        AchievementType achievement;
        if (m_cup100Map.TryGetValue(p_cupId, out achievement))
        {
            return achievement;
        }

        return AchievementType.Invalid;
    }

    public static string GetAchievementId(AchievementType p_achievement)
    {
        string id = string.Empty;

        #if UNITY_ANDROID && !UNITY_WEBGL && ANDROID_CI || UNITY_EDITOR
                id = GetAndroidAchievementId(p_achievement);
        #endif
        #if UNITY_IOS && !UNITY_WEBGL && IOS_CI || UNITY_EDITOR
                id = GetIOSAchievementId(p_achievement);
        #endif

        return id;
    }
     
    static string GetAndroidAchievementId(AchievementType p_achievement)
    {
        string id = string.Empty;

        switch (p_achievement)
        {
            case AchievementType.CaliforniaCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_CALIFORNIA_COMPLETED>";
                break;
            case AchievementType.ChileCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_CHILE_COMPLETED>";
                break;
            case AchievementType.BrazilCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_BRAZIL_COMPLETED>";
                break;
            case AchievementType.SouthAfricaCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_SOUTH_AFRICA_COMPLETED>";
                break;
            case AchievementType.GreeceCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_GREECE_COMPLETED>";
                break;
            case AchievementType.IcelandCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_ICELAND_COMPLETED>";
                break;
            case AchievementType.UAECompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_UAE_COMPLETED>";
                break;
            case AchievementType.IndiaCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_INDIA_COMPLETED>";
                break;
            case AchievementType.AustraliaCompleted:
                id = "<ANDROID_ACHIEVEMENT_ID_AUSTRALIA_COMPLETED>";
                break;
            case AchievementType.HawaiiCompleted:
                id = "";
                break;
            case AchievementType.California100:
                id = "<ANDROID_ACHIEVEMENT_ID_CALIFORNIA_100>";
                break;
            case AchievementType.Chile100:
                id = "<ANDROID_ACHIEVEMENT_ID_CHILE_100>";
                break;
            case AchievementType.Brazil100:
                id = "<ANDROID_ACHIEVEMENT_ID_BRAZIL_100>";
                break;
            case AchievementType.SouthAfrica100:
                id = "<ANDROID_ACHIEVEMENT_ID_SOUTH_AFRICA_100>";
                break;
            case AchievementType.Greece100:
                id = "<ANDROID_ACHIEVEMENT_ID_GREECE_100>";
                break;
            case AchievementType.Iceland100:
                id = "<ANDROID_ACHIEVEMENT_ID_ICELAND_100>";
                break;
            case AchievementType.UAE100:
                id = "<ANDROID_ACHIEVEMENT_ID_UAE_100>";
                break;
            case AchievementType.India100:
                id = "<ANDROID_ACHIEVEMENT_ID_INDIA_100>";
                break;
            case AchievementType.Australia100:
                id = "<ANDROID_ACHIEVEMENT_ID_AUSTRALIA_100>";
                break;
            case AchievementType.Hawaii100:
                id = "";
                break;
            case AchievementType.OSTUnlocked:
                id = "<ANDROID_ACHIEVEMENT_ID_OST_UNLOCKED>";
                break;
            case AchievementType.ExplorerUnlocked:
                id = "<ANDROID_ACHIEVEMENT_ID_EXPLORER_UNLOCKED>";
                break;
            case AchievementType.RetroUnlocked:
                id = "<ANDROID_ACHIEVEMENT_ID_RETRO_UNLOCKED>";
                break;
            case AchievementType.Invalid:
                Debug.Log("[AchievementDataHolder] Cannot get achievement id: invalid type.");
                break;
            case AchievementType.FullSpeedAhead:
                id = "<ANDROID_ACHIEVEMENT_ID_FULL_SPEED_AHEAD>";
                break;
            case AchievementType.NotASingleScratch:
                id = "<ANDROID_ACHIEVEMENT_ID_NOT_A_SINGLE_SCRATCH>";
                break;
            case AchievementType.RoomForImprovements:
                id = "<ANDROID_ACHIEVEMENT_ID_ROOM_FOR_IMPROVEMENTS>";
                break;
        }

        return id;
    }


    static string GetIOSAchievementId(AchievementType p_achievement)
    {
        string id = string.Empty;

        switch (p_achievement)
        {
            case AchievementType.CaliforniaCompleted:
                id = "cup_complete_california";
                break;
            case AchievementType.ChileCompleted:
                id = "cup_complete_chile";
                break;
            case AchievementType.BrazilCompleted:
                id = "cup_complete_brazil";
                break;
            case AchievementType.SouthAfricaCompleted:
                id = "cup_complete_south_africa";
                break;
            case AchievementType.GreeceCompleted:
                id = "cup_complete_greece";
                break;
            case AchievementType.IcelandCompleted:
                id = "cup_complete_iceland";
                break;
            case AchievementType.UAECompleted:
                id = "cup_complete_united_arab_emirates";
                break;
            case AchievementType.IndiaCompleted:
                id = "cup_complete_india";
                break;
            case AchievementType.AustraliaCompleted:
                id = "cup_complete_australia";
                break;
            case AchievementType.HawaiiCompleted:
                id = "";
                break;
            case AchievementType.California100:
                id = "cup_complete_california_pro";
                break;
            case AchievementType.Chile100:
                id = "cup_complete_chile_pro";
                break;
            case AchievementType.Brazil100:
                id = "cup_complete_brazil_pro";
                break;
            case AchievementType.SouthAfrica100:
                id = "cup_complete_south_africa_pro";
                break;
            case AchievementType.Greece100:
                id = "cup_complete_greece_pro";
                break;
            case AchievementType.Iceland100:
                id = "cup_complete_iceland_pro";
                break;
            case AchievementType.UAE100:
                id = "cup_complete_united_arab_emirates_pro";
                break;
            case AchievementType.India100:
                id = "cup_complete_india_pro";
                break;
            case AchievementType.Australia100:
                id = "cup_complete_australia_pro";
                break;
            case AchievementType.Hawaii100:
                id = "";
                break;
            case AchievementType.OSTUnlocked:
                id = "composers_legacy";
                break;
            case AchievementType.ExplorerUnlocked:
                id = "great_scott";
                break;
            case AchievementType.RetroUnlocked:
                id = "retro_head";
                break;
            case AchievementType.Invalid:
                Debug.Log("[AchievementDataHolder] Cannot get achievement id: invalid type.");
                break;
            case AchievementType.FullSpeedAhead:
                id = "full_speed_ahead";
                break;
            case AchievementType.NotASingleScratch:
                id = "not_a_single_scratch";
                break;
            case AchievementType.RoomForImprovements:
                id = "room_for_improvements";
                break;
        }

        return id;
    }

}
