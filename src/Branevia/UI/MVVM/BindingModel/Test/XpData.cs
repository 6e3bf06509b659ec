/*
 * A struct that pairs a current XP count and a total XP count, both ints.
 */
using UnityEngine;

namespace Branevia.UI.MVVM.BindingModel.Test
{
    public struct XpData
    {
        public int CurrentXp;
        public int TotalXp;
    }
}
