using System;
using System.Collections.Generic;
using Branevia.Pattern.Singleton;

/// <summary>
/// Localization key of the text that tells the player how to meet each unlock rule.
/// </summary>
public class UnlockRuleDescriptions : SingletonResourceScriptableObject<UnlockRuleDescriptions>
{
    [Serializable]
    public class Description
    {
        public UnlockRule.RuleEnum Rule;
        public string Key;
    }

    public List<Description> Descriptions = new List<Description>();

    /// <summary>
    /// Empty for a rule without a description.
    /// </summary>
    public string GetDescriptionLocalized(UnlockRule.RuleEnum rule)
    {
        Description description = Descriptions.Find(x => x.Rule == rule);
        return description != null ? TextLocalization.Localize(description.Key) : string.Empty;
    }
}
