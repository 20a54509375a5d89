// Stand-in for Jötunn's configs: recipes and requirements named by prefab name, and the config manager's flags.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Configs;

public class ConfigurationManagerAttributes
{
    public bool IsAdminOnly;
}

public class RequirementConfig(string item, int amount)
{
    public string Item = item;
    public int Amount = amount;
    public int AmountPerLevel;
    public bool Recover = true;
}

public class RecipeConfig
{
    public string Item;
    public int Amount = 1;
    public string CraftingStation;
    private readonly List<RequirementConfig> requirements = new List<RequirementConfig>();

    public void AddRequirement(RequirementConfig requirement) => requirements.Add(requirement);

    // A recipe whose prefabs are mocks by name, resolved when it is added.
    internal Recipe GetRecipe()
    {
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.name = "Recipe_" + Item;
        recipe.m_item = Mock<ItemDrop>.Create(Item);
        recipe.m_amount = Amount;
        recipe.m_craftingStation = CraftingStation == null ? null : Mock<global::CraftingStation>.Create(CraftingStation);
        recipe.m_resources = requirements.Select(r =>
        {
            Piece.Requirement requirement = MockRequirement.Create(r.Item, r.Amount, r.Recover);
            requirement.m_amountPerLevel = r.AmountPerLevel;
            return requirement;
        }).ToArray();
        return recipe;
    }
}
