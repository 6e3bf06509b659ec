/*
 * Sample binding model whose Name and Id setters schedule a change notice, while its public fields
 * hold plain data and nested sets that the injector walks by reflection. XpPotionData keeps a back
 * reference so it can notify through its owner.
 */
using System.Collections.Generic;
using Branevia.UI.MVVM.Attributes;

namespace Branevia.UI.MVVM.BindingModel.Test
{
    [BindingModel("Character")]
    public class CharacterModelBinding : BaseModelBinding
    {
        #region General Properties

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                NotifyChanges();
            }
        }

        private string _id;
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                NotifyChanges();
            }
        }

        public int ThisIsAField;
        public int ThisIsAFieldWhichIsSet;

        public LevelData LevelData;

        /// <summary>
        /// The attribute makes the injector skip this field.
        /// </summary>
        [ExcludeFromBinding]
        public int ThisShouldBeIgnored;



        public IList<SkillModelBinding> Skills;

        public XpPotionData XpPotionData;

        /// <summary>
        /// Hides the protected base method with a public one so that XpPotionData, which sits
        /// outside the class, can raise the notice.
        /// </summary>
        [ExcludeFromBinding]
        public new void NotifyChanges()
        {
            base.NotifyChanges();
        }

        public CharacterModelBinding()
        {
            // Built here so the owner reference is in place before any caller reaches
            // XpPotionData.
            XpPotionData = new XpPotionData(this);
        }
        #endregion

    }

    #region Binding Sets

    public class LevelData
    {
        public int Level;
        public XpData XpData;
        public XpData XpDataAfterLevelUp;
    }

    public class XpPotionData
    {
        private readonly CharacterModelBinding _owner;

        public List<XpPotionModelBinding> AvailableXpPotions;

        /// <summary>
        /// Changing the list alone would notify nobody, so the owner's notice follows the add.
        /// </summary>
        public void AddNewXpPotion()
        {
            AvailableXpPotions.Add(new XpPotionModelBinding());
            _owner.NotifyChanges();
        }

        public XpPotionData(CharacterModelBinding owner)
        {
            _owner = owner;
            AvailableXpPotions = new List<XpPotionModelBinding>();
        }
    }
    #endregion
}
