/*
 * Scales fire effects for TreeLog prefabs without a sub-log prefab, turning each effect to lie
 * along the log.
 */
using UnityEngine;

namespace FireSpreads;

public class ScalerTreeLogHalf : Scaler
{
    public ScalerTreeLogHalf(GameObject go, PrefabBounds bounds) : base(go, bounds)
    {
    }

    public override void ApplyScale(Transform transform, Vector3 scale)
    {
        Vector3 scaleLocal = Vector3.one;
        Vector3 position = transform.localPosition;
        ParticleSystem? system = transform.GetComponent<ParticleSystem>();
        // Every transform, with or without a particle system, takes the game object's world
        // rotation plus 90 degrees about z as its local rotation.
        transform.localRotation = Quaternion.Euler(m_go.transform.rotation.eulerAngles.x,
            m_go.transform.rotation.eulerAngles.y, m_go.transform.rotation.eulerAngles.z + 90);

        if (system != null)
        {
            ParticleSystem.ShapeModule shape = system.shape;
            ParticleSystem.MainModule main = system.main;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            shape.shapeType = ParticleSystemShapeType.Cone;
            
            // The longest side goes on local x and the shortest on y and z, and the system shifts
            // back by half the short side on z. Scale (6, 1, 2) gives (6, 1, 1) at z = -0.5.
            float length = Mathf.Max(scale.x, scale.y, scale.z);
            float shortSides = Mathf.Min(scale.x, scale.y, scale.z);
            scaleLocal.x *= length;
            scaleLocal.y *= shortSides;
            scaleLocal.z *= shortSides;
            position.z = -shortSides/2;

            if (transform.name.Equals("flames (1)"))
            {
                main.simulationSpeed *= 0.5f;
                ParticleSystem.EmissionModule emission = system.emission;
                emission.rateOverTime = 100;
                // Flame start sizes become twice their constant divided by the matching axis.
                // Beech and yggashoot then replace them with fixed sizes of 1 and 2 on x and y,
                // and raise emission to 200.
                main.startSizeX = main.startSizeX.constant / length * 2;
                main.startSizeY = main.startSizeY.constant / shortSides * 2;
                main.startSizeZ = main.startSizeZ.constant / shortSides * 2;

                if (m_go.name.StartsWith("beech") || m_go.name.StartsWith("yggashoot"))
                {
                    main.simulationSpace = ParticleSystemSimulationSpace.Local;
                    main.startSizeX = 1f;
                    main.startSizeY = 2f;
                    emission.rateOverTime = 200;
                }
            }

            if (transform.name.Equals("sparcs (1)"))
            {
                main.simulationSpace = ParticleSystemSimulationSpace.Local;
                // Sparks run twice as fast and emit at half their constant rate.
                main.simulationSpeed *= 2;
                ParticleSystem.EmissionModule emission = system.emission;
                emission.rateOverTime = emission.rateOverTime.constant * 0.5f;
            }
        }

        transform.localScale = scaleLocal;
        transform.localPosition = position;
    }
}
