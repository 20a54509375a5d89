// Stand-in for BepInEx: the plugin base class and the plugin attributes.
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx;

public abstract class BaseUnityPlugin : MonoBehaviour
{
    public ConfigFile Config { get; } = new ConfigFile();
}

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin(string guid, string name, string version) : Attribute;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class BepInDependency(string guid) : Attribute;
