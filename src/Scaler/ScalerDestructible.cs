/*
 * Scales fire effects for prefabs that Scaler.GetScaler does not match as logs, trees or WearNTear
 * pieces.
 */
using UnityEngine;

namespace FireSpreads;

public class ScalerDestructible : Scaler
{
    public ScalerDestructible(GameObject go, PrefabBounds bounds) : base(go, bounds)
    {
    }

    public override void ApplyScale(Transform transform, Vector3 scale)
    {
        Vector3 scaleLocal = Vector3.one;
        Vector3 position = transform.localPosition;
        ParticleSystem? system = transform.GetComponent<ParticleSystem>();
        
        if (system != null)
        {
            ParticleSystem.MainModule main = system.main;
            // For particle systems, the y and z axes are swapped in both the transform scale and
            // the start sizes. Each start size becomes twice its constant divided by the matching
            // axis, so 1 with scale.x 4 gives 0.5.
            scaleLocal.x *= scale.x;
            scaleLocal.z *= scale.y;
            scaleLocal.y *= scale.z;
            
            main.startSizeX = 2*(main.startSizeX.constant / scale.x);
            main.startSizeY = 2*(main.startSizeY.constant / scale.z);
            main.startSizeZ = 2*(main.startSizeZ.constant / scale.y);
            
            ParticleSystem.EmissionModule emission = system.emission;
            
            if (transform.name.Equals("flames (1)"))
            {
                main.simulationSpeed *= 0.1f;
                emission.rateOverTime = 50;
            }
            
            if (transform.name.Equals("sparcs (1)"))
            {
                main.simulationSpace = ParticleSystemSimulationSpace.Local;
                main.simulationSpeed *= 1.5f;
            }
            
            // The prefab-name rules run after the per-child settings and override their emission.
            // A name ending in Stub emits 10 per second, halved to 5 for sparks; stubbe emits 70.
            if (Utils.GetPrefabName(m_go).EndsWith("Stub"))
            {
                emission.rateOverTime = 10;
                if (transform.name.Equals("sparcs (1)"))
                {
                    emission.rateOverTime = emission.rateOverTime.constant / 2f;
                }
            }
            
            if (Utils.GetPrefabName(m_go).Equals("stubbe"))
            {
                emission.rateOverTime = 70;
            }
        }
        else
        {
            scaleLocal.x *= scale.x;
            scaleLocal.y *= scale.y;
            scaleLocal.z *= scale.z;
        }

        // Non-particle transforms scale on all axes in their own order. The local position
        // captured at entry is written back after the scale is set.
        transform.localScale = scaleLocal;
        transform.localPosition = position;
    }
}
