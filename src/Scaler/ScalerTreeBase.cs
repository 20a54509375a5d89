/*
 * Scales fire effects for standing trees, adding a raised smoke source and a configurable burn
 * radius.
 */
using UnityEngine;

namespace FireSpreads;
using static TreeBase;

public class ScalerTreeBase : Scaler
{
    public ScalerTreeBase(GameObject go, PrefabBounds bounds) : base(go, bounds)
    {
    }

    public override void ScalePrefab()
    {
        base.ScalePrefab();
        // Runs after the base scaling. Smoke moves up by 1.5 times the bounds height, so a 10-unit
        // tree lifts it 15 units, and the burn scale is multiplied uniformly by the configured
        // tree burn radius factor.
        Vector3 oldPos = m_smoke.transform.localPosition;
        oldPos.y += m_bounds.m_bounds.size.y * 1.5f;
        m_smoke.transform.localPosition = oldPos;

        m_burn.localScale = Vector3.Scale(m_burn.localScale,
            new Vector3(FireSpreads.TreeBurnRadiusFactorConfig.Value, FireSpreads.TreeBurnRadiusFactorConfig.Value,
                FireSpreads.TreeBurnRadiusFactorConfig.Value));
    }

    public override void ApplyScale(Transform transform, Vector3 scale)
    {
        Vector3 scaleLocal = Vector3.one;
        Vector3 position = transform.localPosition;
        ParticleSystem? system = transform.GetComponent<ParticleSystem>();
        
        if (system != null)
        {
            ParticleSystem.MainModule main = system.main;
            // As with destructibles, particle systems take scale.y on local z and scale.z on local
            // y, but their start sizes are left unchanged.
            scaleLocal.x *= scale.x;
            scaleLocal.z *= scale.y;
            scaleLocal.y *= scale.z;

            ParticleSystem.EmissionModule emission = system.emission;
            // scaleLocal.z holds the height here, so flames on trees at least 15 units tall emit
            // 50 per second. All tree flames also run at 3% of their simulation speed.
            if (transform.name.Equals("flames (1)") && scaleLocal.z >= 15)
            {
                emission.rateOverTime = 50;
            }
            if (transform.name.Equals("flames (1)"))
            {
                main.simulationSpeed *= 0.03f;
            }
        }
        else
        {
            scaleLocal.x *= scale.x;
            scaleLocal.z *= scale.z;
            scaleLocal.y *= scale.y;
        }

        transform.localScale = scaleLocal;
        transform.localPosition = position;
    }
}
