/*
 * Asset holding two editable lists of skin entries, UnlockableSkins and GiftSkins, creatable from
 * Unity's Create menu.
 */
using System.Collections.Generic;

[UnityEngine.CreateAssetMenu]
public class UnlockableSkinsData : Branevia.Pattern.Singleton.SingletonResourceScriptableObject<UnlockableSkinsData>
{
    public List<UnlockableSkin> UnlockableSkins = new List<UnlockableSkin>();

    public List<UnlockableSkin> GiftSkins = new List<UnlockableSkin>();
}
