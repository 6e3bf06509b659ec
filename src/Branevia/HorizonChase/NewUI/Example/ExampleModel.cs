/*
 * Example bindable models: an item whose count notifies bindings after each change, and a player
 * with a class and items that notifies on demand.
 */
using System;
using System.Collections.Generic;
using Branevia.UI.MVVM;

namespace Branevia.HorizonChase.NewUI.Example
{
    [Serializable]
    public class PlayerItem : BaseModelBinding
    {
        public string Name;
        public int Amount;

        public void AddOne()
        {
            Amount++;
            NotifyChanges();
        }

        public void RemoveOne()
        {
            // Amount has no lower bound, so calling this at 0 gives -1.
            Amount--;
            NotifyChanges();
        }
    }

    [Serializable]
    public class PlayerInfo : BaseModelBinding
    {
        public string Name;
        public EPlayerClass Class;
        public List<PlayerItem> Items;

        public void ForceRefresh()
        {
            NotifyChanges();
        }
    }
}
