/*
 * Holds the configured list of key displays, each linking an id to a localization key and an input
 * button. On enable, each item is numbered with its list position. Lookups by id scan the list in
 * order.
 */
using System;
using UnityEngine;
using Branevia.HorizonChase.Input.Model;
using LitJson;
using System.Collections.Generic;
using Branevia.Pattern.Singleton;

namespace Branevia.HorizonChase.Model.UI
{
    [Serializable]
    public class KeyDisplayDataItem
    {
        public string Id;
        public string LocalizationKey;
        public InputButton Button;
        public bool NetworkRestricted;

        /// <summary>
        /// Not serialized. It is filled in by OnEnable with the item's index in KeyDisplays each
        /// time the asset is enabled.
        /// </summary>
        [NonSerialized]
        public int Index;

        public KeyDisplayDataItem()
        { }
    }

    [CreateAssetMenu]
    public class KeyDisplayConfigData : SingletonResourceScriptableObject<KeyDisplayConfigData>
    {
        /// <summary>
        /// Data for key displays via KeyDisplayCommand.
        /// </summary>
        public List<KeyDisplayDataItem> KeyDisplays;

        public KeyDisplayConfigData()
        { }

        void OnEnable()
        {
            for (int i = 0; i < KeyDisplays.Count; i++)
            {
                KeyDisplays[i].Index = i;
            }
        }

        /// <summary>
        /// Returns the first item whose Id equals the given id, or null if none matches. The search
        /// is linear.
        /// </summary>
        public KeyDisplayDataItem GetKeyDisplayData(string id)
        {
            for (int i = 0; i < KeyDisplays.Count; i++)
            {
                var data = KeyDisplays[i];
                if (data.Id == id)
                {
                    return data;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Can be attached to a label to display a button icon.
    /// </summary>
    public class KeyDisplayCommandAttribute : PropertyAttribute
    {
        public KeyDisplayCommandAttribute()
        { }
    }
}
