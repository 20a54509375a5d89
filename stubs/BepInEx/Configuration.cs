// Stand-in for BepInEx's configuration: a config file held in memory, its entries and descriptions.
using System.Collections.Generic;

namespace BepInEx.Configuration;

public record ConfigDefinition(string Section, string Key);

public class ConfigDescription(string description, object acceptableValues = null, params object[] tags);

public class ConfigEntry<T>(T defaultValue)
{
    /// <summary>
    /// Just stores it; BepInEx's setter also clamps to acceptable values, raises SettingChanged and
    /// may save the file.
    /// </summary>
    public T Value { get; set; } = defaultValue;
}

public class ConfigFile
{
    private readonly Dictionary<ConfigDefinition, object> entries = new Dictionary<ConfigDefinition, object>();

    public bool SaveOnConfigSet { get; set; } = true;

    public ICollection<ConfigDefinition> Keys => entries.Keys;

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
    {
        ConfigDefinition definition = new ConfigDefinition(section, key);
        if (!entries.TryGetValue(definition, out object entry))
        {
            entries[definition] = entry = new ConfigEntry<T>(defaultValue);
        }
        return (ConfigEntry<T>)entry;
    }

    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        return Bind(section, key, defaultValue, new ConfigDescription(description));
    }
}
