/*
 * Adds three weather-driven random events once RandEventSystem has woken up, each built from
 * config values read at that moment. Each event forces an environment, is limited to a configured
 * biome and global-key conditions, and carries a fire_lightning spawn entry. Thunderstruck also
 * gets a Thor entry and Thundersnow an odin entry, both with fixed intervals. The SpawnSystem
 * prefixes in this mod place the fire_lightning and Thor entries using the radius values set here.
 * Config values are copied into the event fields, so changes after Awake do not reach these
 * events.
 */
using HarmonyLib;
using Jotunn.Managers;

namespace FireSpreads
{
	[HarmonyPatch(typeof(RandEventSystem))]
	[HarmonyPatch("Awake")]
	internal class RandEventSystemAwake_patch
	{
		private static void Postfix(ref RandEventSystem __instance)
		{
			// Start and end messages are localized now, so they keep the language that is active
			// when the event system wakes.
			var thunderstruck = new RandomEvent();
			thunderstruck.m_name = "Thunderstruck";
			thunderstruck.m_enabled = true;
			thunderstruck.m_startMessage = Localization.instance.Localize("$event_thunderstruck_start");
			thunderstruck.m_endMessage = Localization.instance.Localize("$event_thunderstruck_end");
			thunderstruck.m_duration = FireSpreads.EventThunderstruckDurationConfig.Value;
			thunderstruck.m_forceEnvironment = "ThunderStorm";
			thunderstruck.m_biome = FireSpreads.EventThunderstruckBiomeConfig.Value;
			// Global-key lists come from FireSpreads.Parse2List on the config string. They are
			// appended to the event's existing lists, not put in their place.
			thunderstruck.m_requiredGlobalKeys.AddRange(FireSpreads.Parse2List(FireSpreads.EventThunderstruckReqGlobKeyConfig.Value));
			thunderstruck.m_notRequiredGlobalKeys.AddRange(
				FireSpreads.Parse2List(FireSpreads.EventThunderstruckNotReqGlobKeyConfig.Value));

			// Every spawn entry repeats the event's biome config, so spawning follows the same
			// biome setting as the event.
			var spawn = new SpawnSystem.SpawnData();
			spawn.m_enabled = true;
			// The SpawnSystem prefixes match spawn.m_prefab.name against this exact name, so
			// renaming the prefab here also turns off its custom placement.
			spawn.m_prefab = PrefabManager.Instance.GetPrefab("fire_lightning");
			spawn.m_spawnAtDay = true;
			spawn.m_spawnAtNight = true;
			spawn.m_spawnInterval = FireSpreads.EventThunderstruckSpawnIntervalConfig.Value;
			spawn.m_biome = FireSpreads.EventThunderstruckBiomeConfig.Value;
			spawn.m_spawnRadiusMin = FireSpreads.EventThunderstruckMinSpawnRadiusConfig.Value;
			spawn.m_spawnRadiusMax = FireSpreads.EventThunderstruckMaxSpawnRadiusConfig.Value;
			thunderstruck.m_spawn.Add(spawn);

			spawn = new SpawnSystem.SpawnData();
			spawn.m_enabled = true;
			spawn.m_prefab = PrefabManager.Instance.GetPrefab("Thor");
			spawn.m_spawnAtDay = true;
			spawn.m_spawnAtNight = true;
			// Thor uses a fixed interval of 100, not a config value. Its biome and radius still
			// follow the Thunderstruck config.
			spawn.m_spawnInterval = 100.0f;
			spawn.m_biome = FireSpreads.EventThunderstruckBiomeConfig.Value;
			spawn.m_spawnRadiusMin = FireSpreads.EventThunderstruckMinSpawnRadiusConfig.Value;
			spawn.m_spawnRadiusMax = FireSpreads.EventThunderstruckMaxSpawnRadiusConfig.Value;
			thunderstruck.m_spawn.Add(spawn);


			// The event is appended only after all of its spawn entries are attached.
			RandEventSystem.instance.m_events.Add(thunderstruck);

			// Thundersnow follows the Thunderstruck pattern with its own config keys and a
			// SnowStorm environment.
			var thundersnow = new RandomEvent();
			thundersnow.m_name = "Thundersnow";
			thundersnow.m_enabled = true;
			thundersnow.m_startMessage = Localization.instance.Localize("$event_thundersnow_start");
			thundersnow.m_endMessage = Localization.instance.Localize("$event_thundersnow_end");
			thundersnow.m_duration = FireSpreads.EventThundersnowDurationConfig.Value;
			thundersnow.m_forceEnvironment = "SnowStorm";
			thundersnow.m_biome = FireSpreads.EventThundersnowBiomeConfig.Value;
			thundersnow.m_requiredGlobalKeys.AddRange(FireSpreads.Parse2List(FireSpreads.EventThundersnowReqGlobKeyConfig.Value));
			thundersnow.m_notRequiredGlobalKeys.AddRange(
				FireSpreads.Parse2List(FireSpreads.EventThundersnowNotReqGlobKeyConfig.Value));

			spawn = new SpawnSystem.SpawnData();
			spawn.m_enabled = true;
			spawn.m_prefab = PrefabManager.Instance.GetPrefab("fire_lightning");
			spawn.m_spawnAtDay = true;
			spawn.m_spawnAtNight = true;
			spawn.m_spawnInterval = FireSpreads.EventThundersnowSpawnIntervalConfig.Value;
			spawn.m_biome = FireSpreads.EventThundersnowBiomeConfig.Value;
			spawn.m_spawnRadiusMin = FireSpreads.EventThundersnowMinSpawnRadiusConfig.Value;
			spawn.m_spawnRadiusMax = FireSpreads.EventThundersnowMaxSpawnRadiusConfig.Value;
			thundersnow.m_spawn.Add(spawn);

			spawn = new SpawnSystem.SpawnData();
			spawn.m_enabled = true;
			// The odin entry gets no custom placement from the SpawnSystem prefixes, so the game's
			// normal spawn-point search handles it.
			spawn.m_prefab = PrefabManager.Instance.GetPrefab("odin");
			spawn.m_spawnAtDay = true;
			spawn.m_spawnAtNight = true;
			spawn.m_spawnInterval = 60.0f;
			spawn.m_biome = FireSpreads.EventThundersnowBiomeConfig.Value;
			spawn.m_spawnRadiusMin = FireSpreads.EventThundersnowMinSpawnRadiusConfig.Value;
			spawn.m_spawnRadiusMax = FireSpreads.EventThundersnowMaxSpawnRadiusConfig.Value;
			thundersnow.m_spawn.Add(spawn);

			RandEventSystem.instance.m_events.Add(thundersnow);

			// Thunderstormdry forces the Eikthyr environment and carries only the lightning entry.
			var thunderstormdry = new RandomEvent();
			thunderstormdry.m_name = "Thunderstormdry";
			thunderstormdry.m_enabled = true;
			thunderstormdry.m_startMessage = Localization.instance.Localize("$event_thunderstormdry_start");
			thunderstormdry.m_endMessage = Localization.instance.Localize("$event_thunderstormdry_end");
			thunderstormdry.m_duration = FireSpreads.EventThunderstormdryDurationConfig.Value;
			thunderstormdry.m_forceEnvironment = "Eikthyr";
			thunderstormdry.m_biome = FireSpreads.EventThunderstormdryBiomeConfig.Value;
			thunderstormdry.m_requiredGlobalKeys.AddRange(
				FireSpreads.Parse2List(FireSpreads.EventThunderstormdryReqGlobKeyConfig.Value));
			thunderstormdry.m_notRequiredGlobalKeys.AddRange(
				FireSpreads.Parse2List(FireSpreads.EventThunderstormdryNotReqGlobKeyConfig.Value));

			spawn = new SpawnSystem.SpawnData();
			spawn.m_enabled = true;
			spawn.m_prefab = PrefabManager.Instance.GetPrefab("fire_lightning");
			spawn.m_spawnAtDay = true;
			spawn.m_spawnAtNight = true;
			spawn.m_spawnInterval = FireSpreads.EventThunderstormdrySpawnIntervalConfig.Value;
			spawn.m_biome = FireSpreads.EventThunderstormdryBiomeConfig.Value;
			spawn.m_spawnRadiusMin = FireSpreads.EventThunderstormdryMinSpawnRadiusConfig.Value;
			spawn.m_spawnRadiusMax = FireSpreads.EventThunderstormdryMaxSpawnRadiusConfig.Value;
			thunderstormdry.m_spawn.Add(spawn);

			RandEventSystem.instance.m_events.Add(thunderstormdry);
		}
	}
}
