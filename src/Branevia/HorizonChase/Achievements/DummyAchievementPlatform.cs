using Branevia.HorizonChase.Achievements.Model;
using Branevia.HorizonChase.Achievements.Platform;
using Branevia.HorizonChase.Input.Model;

namespace Branevia.HorizonChase.Achievements
{
    /// <summary>
    /// Every member ignores its arguments, so unlocks and stat updates are discarded.
    /// </summary>
    internal class DummyAchievementPlatform : IAchievementPlatform
    {
        public void Unlock(IInputUser user, EAchievementId achievementId) { }

        public void UpdateStat(IInputUser user, EAchievementId achievementId, float floatStat) { }

        public void UpdateStat(IInputUser user, EAchievementId achievementId, int intStat) { }
    }
}
