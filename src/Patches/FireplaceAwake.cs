/*
 * Records each waking fireplace in FireController.s_fireplaces, keyed by game object; the check
 * skips objects already present.
 */
using HarmonyLib;

namespace FireSpreads
{
	[HarmonyPatch(typeof(Fireplace))]
	[HarmonyPatch("Awake")]
	internal class FireplaceAwake_patch
	{
		private static void Postfix(ref Fireplace __instance)
		{
			if (!FireController.s_fireplaces.ContainsKey(__instance.gameObject))
				FireController.s_fireplaces.Add(__instance.gameObject, __instance);
		}
	}
}
