// Stand-in for Jötunn's entities: custom items and recipes, and mocks that name a game prefab until it is resolved.
using System;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities;

public class CustomItem(GameObject itemPrefab, bool fixReference)
{
    public GameObject ItemPrefab => itemPrefab;
    public ItemDrop ItemDrop { get; } = itemPrefab.GetComponent<ItemDrop>();
    public bool FixReference => fixReference;
}

public class CustomRecipe(Recipe recipe, bool fixReference, bool fixRequirementReferences)
{
    public CustomRecipe(RecipeConfig config) : this(config.GetRecipe(), true, true)
    {
    }

    public Recipe Recipe => recipe;
    public bool FixReference => fixReference;
    public bool FixRequirementReferences => fixRequirementReferences;
}

public static class Mock<T> where T : Component
{
    public const string Prefix = "mock_";

    /// <summary>
    /// Mock names here start with mock_ rather than Jötunn's JVLmock_. ItemManager.Resolve strips
    /// this prefix to find the real prefab.
    /// </summary>
    public static T Create(string name) => PrefabManager.AsPrefab(() => new GameObject(Prefix + name)).AddComponent<T>();
}

public static class MockRequirement
{
    public static Piece.Requirement Create(string name, int amount, bool recover)
    {
        return new Piece.Requirement { m_resItem = Mock<ItemDrop>.Create(name), m_amount = amount, m_recover = recover };
    }
}
