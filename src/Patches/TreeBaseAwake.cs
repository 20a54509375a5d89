/*
 * Hooks each TreeBase as it wakes, registering the fire-resist handler and restoring fire state or
 * the scorched tint from network data.
 */
using HarmonyLib;

namespace FireSpreads
{
	[HarmonyPatch(typeof(TreeBase))]
	[HarmonyPatch("Awake")]
	public static class TreeBase_Awake
	{
		private static void Postfix(TreeBase __instance)
		{
			__instance.m_nview.Register<float>("FireResistsChanged", (sender, fireresists) =>
				FireController.FireState.FireresistsChanged(__instance, sender, fireresists, inst => inst.m_nview));
			// Burning trees resume after a 10-unit late-init delay. Non-burning trees only get the
			// tint if one is recorded.
			if (FireController.Instance.IsBurning(__instance.m_nview))
			{
				FireController.Instance.AddLateInit(__instance, __instance.m_nview, 10.0F, false);
				FireController.Instance.AddFireStateTo(__instance, false);
			}
			else
			{
				if (FireController.Instance.HasBurnTint(__instance.m_nview))
					FireController.SetVisualTinted(__instance.gameObject);
			}
		}
	}
}
