/*
 * Hooks each TreeLog as it wakes, registering the fire-resist handler and restoring fire state or
 * the scorched tint from network data.
 */
using HarmonyLib;

namespace FireSpreads
{
	[HarmonyPatch(typeof(TreeLog))]
	[HarmonyPatch("Awake")]
	public static class TreeLog_Awake
	{
		private static void Postfix(TreeLog __instance)
		{
			__instance.m_nview.Register<float>("FireResistsChanged", (sender, fireresists) =>
				FireController.FireState.FireresistsChanged(__instance, sender, fireresists, inst => inst.m_nview));
			if (FireController.Instance.IsBurning(__instance.m_nview))
			{
				FireController.Instance.AddLateInit(__instance, __instance.m_nview, 10.0F, false);
				var firestate = FireController.Instance.AddFireStateTo(__instance, false);
				// Unlike the TreeBase and Destructible hooks, a restored log also gets
				// m_burnStartHealth overwritten, as freshly ignited logs do.
				firestate.m_burnStartHealth = 999999.0F;
			}
			else
			{
				if (FireController.Instance.HasBurnTint(__instance.m_nview))
					FireController.SetVisualTinted(__instance.gameObject);
			}
		}
	}
}
