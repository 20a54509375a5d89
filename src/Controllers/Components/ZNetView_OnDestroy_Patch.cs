/*
 * Runs before any ZNetView is destroyed, so FireController can drop fire tied to that object.
 */
using HarmonyLib;

namespace FireSpreads
{
	[HarmonyPatch(typeof(ZNetView))]
	[HarmonyPatch("OnDestroy")]

	public static class ZNetView_OnDestroy_Patch
	{
		static void Prefix(ZNetView __instance)
		{
			FireController.DestroyFire(__instance.gameObject);
		}
	}
}
