/*
 * Rewrites Projectile.OnHit so that a hook receives the projectile and the hit's HitData just
 * before the projectile's damage is copied into that HitData. The hook raises the hit's tool tier
 * to the configured fire tier for one named projectile prefab and leaves all others alone.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace FireSpreads.Patches
{
    [HarmonyPatch(typeof(Projectile))]
    internal static class ProjectilePatch
    {
        #region Projectile

        [HarmonyTranspiler, HarmonyPatch(nameof(Projectile.OnHit))]
        private static IEnumerable<CodeInstruction> OnHitTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            // The first matched instruction loads the HitData local, so it is saved and reused to
            // pass that same object to the hook; the call goes in before the match, and a missing
            // pattern throws instead of silently skipping the patch.
            return new CodeMatcher(instructions)
                .MatchStartForward(
                    new CodeMatch(OpCodes.Ldloc_S),
                    new CodeMatch(OpCodes.Ldarg_0),
                    new CodeMatch(OpCodes.Ldfld, AccessTools.Field(typeof(Projectile), nameof(Projectile.m_damage))),
                    new CodeMatch(OpCodes.Stfld, AccessTools.Field(typeof(HitData), nameof(HitData.m_damage))))
                .ThrowIfInvalid($"Could not patch Projectile.{nameof(Projectile.OnHit)}()! ({nameof(Projectile.m_damage)})")
                .SaveInstruction(0, out CodeInstruction hitDataInstruction)
                .InsertAndAdvance(
                    new CodeInstruction(OpCodes.Ldarg_0),
                    hitDataInstruction,
                    CodeInstruction.CallClosure<System.Action<Projectile, HitData>>(OnHitDelegate)
                ).InstructionEnumeration();
        }

        private static void OnHitDelegate(Projectile projectile, HitData hitData)
        {
            if (projectile.m_nview.GetPrefabName() == "arrow_eternal_flame_projectile")
            {
                // The configured tier is cast to short to fit m_toolTier.
                hitData.m_toolTier = (short)FireSpreads.FireToolTier;
            }
        }

        #endregion Projectile
    }
}
