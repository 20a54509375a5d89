/*
 * After DungeonDB starts, registers the fire prefabs first, then the fire locations, then the fire
 * dungeons.
 */
using HarmonyLib;
using Jotunn.Managers;

namespace FireSpreads
{
	[HarmonyPatch(typeof(DungeonDB), "Start")]
	class DungeonDB_Start_patch
	{
		static void Postfix()
		{
			FireSpreads.AddFirePrefabs();
			FireSpreads.AddFireLocations();
			FireSpreads.AddFireDungeons();
		}
	}
}
