/*
 * Declares per-user achievement calls. Unlock grants an achievement outright, and the two
 * UpdateStat overloads send a float or an int value for the same achievement id.
 */
using Branevia.HorizonChase.Achievements.Model;
using Branevia.HorizonChase.Input.Model;

namespace Branevia.HorizonChase.Achievements.Platform
{
    public interface IAchievementPlatform
    {
        void Unlock(IInputUser user, EAchievementId achievementId);
        void UpdateStat(IInputUser user, EAchievementId achievementId, float floatStat);
        void UpdateStat(IInputUser user, EAchievementId achievementId, int intStat);
    }
}
