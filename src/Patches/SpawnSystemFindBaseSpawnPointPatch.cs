/*
 * Replaces the game's spawn-point search for fire_lightning and Thor spawns, placing them around
 * the active random event. Other prefabs fall through to the original method.
 */
using HarmonyLib;
using UnityEngine;

namespace FireSpreads
{
	[HarmonyPatch(typeof(SpawnSystem))]
	[HarmonyPatch("FindBaseSpawnPoint")]
	internal class SpawnSystemFindBaseSpawnPoint_patch
	{
		private static bool Prefix(SpawnSystem.SpawnData spawn, ref Vector3 spawnCenter,
			ref SpawnSystem __instance, ref bool __result)
		{
			if (spawn.m_prefab.name == "fire_lightning")
			{
				// The centre is the running event's position, not the value the caller passed in;
				// the chosen point is returned through the same ref.
				spawnCenter = RandEventSystem.instance.m_randomEvent.m_pos;
				var minRadius = spawn.m_spawnRadiusMin;
				var maxRadius = spawn.m_spawnRadiusMax;
				// Random.Range with int arguments gives a whole-degree yaw from 0 to 359. For
				// example, a centre of (100, 0, 50), a yaw of 90 and a distance of 20 give (120,
				// ground height, 50).
				var dir = Quaternion.Euler(0.0f, Random.Range(0, 360), 0.0f) * Vector3.forward;
				var spawnPoint = spawnCenter + dir * Random.Range(minRadius, maxRadius);
				Heightmap.GetHeight(spawnPoint, out float height);
				spawnPoint.y = height;
				spawnCenter = spawnPoint;
				// Setting __result and returning false skips the original search and reports
				// success.
				__result = true;
				return false;
			}

			if (spawn.m_prefab.name == "Thor")
			{
				spawnCenter = RandEventSystem.instance.m_randomEvent.m_pos;
				var minRadius = spawn.m_spawnRadiusMin;
				var maxRadius = spawn.m_spawnRadiusMax;
				var dir = Quaternion.Euler(0.0f, Random.Range(0, 360), 0.0f) * Vector3.forward;
				var spawnPoint = spawnCenter + dir * Random.Range(minRadius, maxRadius);
				Heightmap.GetHeight(spawnPoint, out float height);
				// Thor is placed 85 units above the ground at the chosen point, while lightning
				// sits on the ground.
				spawnPoint.y = height + 85.0F;
				spawnCenter = spawnPoint;
				__result = true;
				return false;
			}

			return true;
		}
	}
}
