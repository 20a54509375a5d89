/*
 * When a burning Destructible is destroyed, every entry in its DropOnDestroyed table is switched
 * to Coal before the game's own Destroy runs.
 */
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace FireSpreads
{
	[HarmonyPatch(typeof(Destructible))]
	[HarmonyPatch("Destroy")]
	public static class Destructible_Destroy
	{
		private static bool Prefix(Vector3 hitPoint, Vector3 hitDir, Destructible __instance)
		{
			if (FireController.Instance.IsBurning(__instance.m_nview))
			{
				var dropOnDestroyed = __instance.GetComponent<DropOnDestroyed>();
				if (dropOnDestroyed != null)
					for (var i = 0; i < dropOnDestroyed.m_dropWhenDestroyed.m_drops.Count; i++)
					{
						// Each element is copied out, given the Coal prefab and written back,
						// which a struct element needs for the change to stick.
						var drop = dropOnDestroyed.m_dropWhenDestroyed.m_drops[i];
						drop.m_item = ObjectDB.instance.GetItemPrefab("Coal");
						dropOnDestroyed.m_dropWhenDestroyed.m_drops[i] = drop;
					}
			}

			// Returning true lets the original Destroy run, and it now drops the swapped items.
			return true;
		}
	}
}
