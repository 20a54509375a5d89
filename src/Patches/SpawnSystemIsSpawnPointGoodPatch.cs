/*
 * Accepts every candidate point for fire_lightning and Thor spawns, so the game's placement checks
 * cannot reject the positions from the FindBaseSpawnPoint prefix.
 */
using HarmonyLib;
using UnityEngine;

namespace FireSpreads
{
    [HarmonyPatch(typeof(SpawnSystem))]
    [HarmonyPatch("IsSpawnPointGood")]
    internal class SpawnSystemIsSpawnPointGood_patch
    {
        private static bool Prefix(SpawnSystem.SpawnData spawn, ref Vector3 spawnPoint,
            ref SpawnSystem __instance, ref bool __result)
        {
            if (spawn.m_prefab.name == "fire_lightning" || spawn.m_prefab.name == "Thor")
            {
                __result = true;
                return false;
            }

            return true;
        }
    }
}
