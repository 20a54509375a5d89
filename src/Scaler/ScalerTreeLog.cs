/*
 * Scales fire effects for full tree logs by turning each particle system into a cone stretched
 * along the log's longest side.
 */
using UnityEngine;

namespace FireSpreads;

public class ScalerTreeLog : Scaler
{
    public ScalerTreeLog(GameObject go, PrefabBounds bounds) : base(go, bounds)
    {
    }

    public override void ScalePrefab()
    {
        base.ScalePrefab();

        // Always reset the base scale of the fire for TreeLog!
        m_fire.transform.localScale = Vector3.one;
    }

    public override void ApplyScale(Transform transform, Vector3 scale)
    {
        Vector3 scaleLocal = Vector3.one;
        Vector3 position = transform.localPosition;
        ParticleSystem? system = transform.GetComponent<ParticleSystem>();
        
        // Transforms without a particle system end with a local scale of one and keep their
        // original position.
        if (system != null)
        {
            ParticleSystem.ShapeModule shape = system.shape;
            ParticleSystem.MainModule main = system.main;
            ParticleSystem.RotationOverLifetimeModule rotationOverLifetime = system.rotationOverLifetime;
            shape.shapeType = ParticleSystemShapeType.Cone;

            // The longest bounds side sets the cone length and the shortest sets its width. Scale
            // (2, 8, 1) gives local scale (1, 1, 5.33) and moves the system to y = -4, half the
            // length down.
            float length = Mathf.Max(scale.x, scale.y, scale.z);
            float shortSides = Mathf.Min(scale.x, scale.y, scale.z);
            scaleLocal.x *= shortSides;
            scaleLocal.y *= shortSides;
            scaleLocal.z *= 2*length/3f;
            position.y = -length/2;

            ParticleSystem.EmissionModule emission = system.emission;
            
            // Since we always apply 1 as the scale to the Shape module for the Parent Transform of TreeLog, we apply a correction here
            main.simulationSpeed *= 0.1f;
            // Sparks undo the earlier slowdown and go further: 0.1 times 20 leaves them at twice
            // their original simulation speed, simulated in local space.
            if (transform.name.Equals("sparcs (1)"))
            {
                main.simulationSpace = ParticleSystemSimulationSpace.Local;
                main.simulationSpeed = 20* main.simulationSpeed;
            }

            if (transform.name.Equals("flames (1)"))
            {
                emission.rateOverTime = 100;

                if (m_go.name.StartsWith("beech") || m_go.name.StartsWith("yggashoot"))
                {
                    emission.rateOverTime = 200;
                    rotationOverLifetime.enabled = true;
                    rotationOverLifetime.x = 10;
                    rotationOverLifetime.y = 10;
                    rotationOverLifetime.z = 10;
                    main.startSizeX = 0.7f;
                }
                // The clamp applies to every flame system and keeps the start size between 0.1 and
                // 1.5, so the beech and yggashoot value of 0.7 passes through unchanged.
                main.startSizeX = Mathf.Clamp(main.startSizeX.constant, 0.1f, 1.5f);
            }
        }

        transform.localScale = scaleLocal;
        transform.localPosition = position;
    }
}
