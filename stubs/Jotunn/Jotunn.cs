// Stand-in for Jötunn's entry points: its GUID, its logger, and the hooks by which the host plays Jötunn's start-up.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Jotunn.Managers;

namespace Jotunn;

public static class Main
{
    public const string ModGuid = "com.jotunn.jotunn";

    // Jötunn reads each mod's Translations/<language>/*.json at start; the plugin's lie beside it.
    public static void LoadTranslations()
    {
        string language = Localization.instance.GetSelectedLanguage();
        foreach (string dir in Directory.GetDirectories(AppContext.BaseDirectory, language, SearchOption.AllDirectories))
        {
            if (Path.GetFileName(Path.GetDirectoryName(dir)) != "Translations")
            {
                continue;
            }
            foreach (string file in Directory.GetFiles(dir, "*.json"))
            {
                foreach (KeyValuePair<string, string> word in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)))
                {
                    Localization.instance.AddWord(word.Key, word.Value);
                }
            }
        }
    }

    public static void VanillaPrefabsAvailable() => PrefabManager.RaiseVanillaPrefabsAvailable();

    public static void PiecesRegistered() => PieceManager.RaisePiecesRegistered();

    public static void ConfigurationSynchronized(bool initial = true) => SynchronizationManager.RaiseConfigurationSynchronized(initial);
}

public static class Logger
{
    /// <summary>
    /// Writes straight to the console, whereas Jötunn's logger goes through a BepInEx log source.
    /// </summary>
    public static void LogInfo(object data) => Console.WriteLine("[Info   : Jotunn] " + data);

    public static void LogWarning(object data) => Console.WriteLine("[Warning: Jotunn] " + data);
}
