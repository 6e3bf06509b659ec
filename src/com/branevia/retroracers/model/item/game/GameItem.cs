/*
 * Base type for game items, carrying an id and a display name.
 */
using System;

namespace com.branevia.retroracers.model.item.game
{
    [Serializable]
    public class GameItem
    {
        public string ItemId;
        public string ItemName;
    }
}
