/*
 * During OnEnable, fills a CharacterModelBinding with sample names, skills, potions and level data
 * and passes it to InjectObject. It then renames the character and injects a separate potion
 * model.
 */
using System.Collections.Generic;
using Branevia.UI.MVVM.Attributes;
using Branevia.UI.MVVM.BindingModel.Test;
using UnityEngine;

namespace Branevia.UI.MVVM.BindingModel.Test
{
    /// <summary>
    /// Test for ViewModels
    /// </summary>
    [Injects(typeof(CharacterModelBinding), typeof(XpPotionModelBinding))]
    public class BindingModelTestViewModel : ViewModel
    {
        /// <summary>
        /// One instance lives as long as the view model, so each enable overwrites its data instead
        /// of creating a new character.
        /// </summary>
        private readonly CharacterModelBinding _character = new CharacterModelBinding();

        public PropertyBinding<string> OldBinding;

        public void OnEnable()
        {
            OldBinding.Value = "Hello World from old binding!";
            _character.Name = "Original Name";
            _character.ThisIsAFieldWhichIsSet = 42;


            // Replacing the list assigns a public field, which raises no change notice; of the
            // members set here, only the Name setter notifies.
            _character.Skills = new List<SkillModelBinding>
            {
                new SkillModelBinding {Name = "Safety Safe"},
                new SkillModelBinding {Name = "Mystery Gift"}
            };

            _character.XpPotionData.AvailableXpPotions = new List<XpPotionModelBinding>
            {
                new XpPotionModelBinding(),
                new XpPotionModelBinding(),
                new XpPotionModelBinding()
            };

            _character.LevelData = new LevelData
            {
                Level = 8,
                XpData = new XpData
                {
                    CurrentXp = 100,
                    TotalXp = 200
                },
                XpDataAfterLevelUp = new XpData
                {
                    CurrentXp = 50,
                    TotalXp = 300
                }
            };
            InjectObject(_character);

            // Both Name assignments happen inside this one call, so this second NotifyChanges
            // finds the first still pending and returns at once; observers get a single
            // end-of-frame callback.
            _character.Name = "Modified Name";

            InjectObject(new XpPotionModelBinding());
        }
    }
}
