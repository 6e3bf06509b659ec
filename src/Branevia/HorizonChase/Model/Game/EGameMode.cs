/*
 * Lists the serializable game modes. None, at 0, is the default value.
 */
namespace Branevia.HorizonChase.Model.Game
{
    [System.Serializable]
    public enum EGameMode
    {
        None,
        Campaign,
        Tournament,
        Endurance,

        LiveTrials,
        ExtraCampaign
    }
}
