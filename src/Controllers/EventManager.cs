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
			var thunderstruck = new RandomEvent();
			thunderstruck.m_name = "Thunderstruck";
			thunderstruck.m_enabled = true;
			thunderstruck.m_startMessage = Localization.instance.Localize("$event_thunderstruck_start");
			thunderstruck.m_endMessage = Localization.instance.Localize("$event_thunderstruck_end");
			thunderstruck.m_duration = FireSpreads.EventThunderstruckDurationConfig.Value;
			thunderstruck.m_forceEnvironment = "ThunderStorm";
			thunderstruck.m_biome = FireSpreads.EventThunderstruckBiomeConfig.Value;
			thunderstruck.m_requiredGlobalKeys.AddRange(FireSpreads.Parse2List(FireSpreads.EventThunderstruckReqGlobKeyConfig.Value));
			thunderstruck.m_notRequiredGlobalKeys.AddRange(
				FireSpreads.Parse2List(FireSpreads.EventThunderstruckNotReqGlobKeyConfig.Value));

			SpawnSystem.SpawnData _GameObject;

			_GameObject = new SpawnSystem.SpawnData();
			_GameObject.m_enabled = true;
			_GameObject.m_prefab = PrefabManager.Instance.GetPrefab("fire_lightning");
			_GameObject.m_spawnAtDay = true;
			_GameObject.m_spawnAtNight = true;
			_GameObject.m_spawnInterval = _GameObject.m_spawnInterval = FireSpreads.EventThunderstruckSpawnIntervalConfig.Value;
			_GameObject.m_biome = FireSpreads.EventThunderstruckBiomeConfig.Value;
			_GameObject.m_spawnRadiusMin = FireSpreads.EventThunderstruckMinSpawnRadiusConfig.Value;
			_GameObject.m_spawnRadiusMax = FireSpreads.EventThunderstruckMaxSpawnRadiusConfig.Value;
			thunderstruck.m_spawn.Add(_GameObject);

			_GameObject = new SpawnSystem.SpawnData();
			_GameObject.m_enabled = true;
			_GameObject.m_prefab = PrefabManager.Instance.GetPrefab("Thor");
			_GameObject.m_spawnAtDay = true;
			_GameObject.m_spawnAtNight = true;
			_GameObject.m_spawnInterval = 100.0f;
			_GameObject.m_biome = FireSpreads.EventThunderstruckBiomeConfig.Value;
			_GameObject.m_spawnRadiusMin = FireSpreads.EventThunderstruckMinSpawnRadiusConfig.Value;
			_GameObject.m_spawnRadiusMax = FireSpreads.EventThunderstruckMaxSpawnRadiusConfig.Value;
			thunderstruck.m_spawn.Add(_GameObject);


			RandEventSystem.instance.m_events.Add(thunderstruck);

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

			_GameObject = new SpawnSystem.SpawnData();
			_GameObject.m_enabled = true;
			_GameObject.m_prefab = PrefabManager.Instance.GetPrefab("fire_lightning");
			_GameObject.m_spawnAtDay = true;
			_GameObject.m_spawnAtNight = true;
			_GameObject.m_spawnInterval = FireSpreads.EventThundersnowSpawnIntervalConfig.Value;
			_GameObject.m_biome = FireSpreads.EventThundersnowBiomeConfig.Value;
			_GameObject.m_spawnRadiusMin = FireSpreads.EventThundersnowMinSpawnRadiusConfig.Value;
			_GameObject.m_spawnRadiusMax = FireSpreads.EventThundersnowMaxSpawnRadiusConfig.Value;
			thundersnow.m_spawn.Add(_GameObject);

			_GameObject = new SpawnSystem.SpawnData();
			_GameObject.m_enabled = true;
			_GameObject.m_prefab = PrefabManager.Instance.GetPrefab("odin");
			_GameObject.m_spawnAtDay = true;
			_GameObject.m_spawnAtNight = true;
			_GameObject.m_spawnInterval = 60.0f;
			_GameObject.m_biome = FireSpreads.EventThundersnowBiomeConfig.Value;
			_GameObject.m_spawnRadiusMin = FireSpreads.EventThundersnowMinSpawnRadiusConfig.Value;
			_GameObject.m_spawnRadiusMax = FireSpreads.EventThundersnowMaxSpawnRadiusConfig.Value;
			thundersnow.m_spawn.Add(_GameObject);

			RandEventSystem.instance.m_events.Add(thundersnow);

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

			_GameObject = new SpawnSystem.SpawnData();
			_GameObject.m_enabled = true;
			_GameObject.m_prefab = PrefabManager.Instance.GetPrefab("fire_lightning");
			_GameObject.m_spawnAtDay = true;
			_GameObject.m_spawnAtNight = true;
			_GameObject.m_spawnInterval = FireSpreads.EventThunderstormdrySpawnIntervalConfig.Value;
			_GameObject.m_biome = FireSpreads.EventThunderstormdryBiomeConfig.Value;
			_GameObject.m_spawnRadiusMin = FireSpreads.EventThunderstormdryMinSpawnRadiusConfig.Value;
			_GameObject.m_spawnRadiusMax = FireSpreads.EventThunderstormdryMaxSpawnRadiusConfig.Value;
			thunderstormdry.m_spawn.Add(_GameObject);

			RandEventSystem.instance.m_events.Add(thunderstormdry);
		}
	}
}
