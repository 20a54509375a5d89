/*
 * Scales fire effects for WearNTear building pieces, enlarging the reference scale and choosing
 * one of three treatments by size.
 */
using UnityEngine;

namespace FireSpreads;

public class ScalerWNT : Scaler
{
    public ScalerWNT(GameObject go, PrefabBounds bounds) : base(go, bounds)
    {
    }
    
    public override Vector3 GetRefScale()
    {
        Vector3 refScale = new Vector3(m_bounds.m_bounds.size.x, m_bounds.m_bounds.size.y, m_bounds.m_bounds.size.z);
        // Each axis is raised to at least 1 and then enlarged by 20%, so bounds of 0.5, 3, 2 give
        // 1.2, 3.6, 2.4.
        if (refScale.x < 1) refScale.x = 1;
        if (refScale.y < 1) refScale.y = 1;
        if (refScale.z < 1) refScale.z = 1;
        refScale.x *= 1.2f;
        refScale.y *= 1.2f;
        refScale.z *= 1.2f;
        return refScale;
    }
    
    public override void ApplyScale(Transform transform, Vector3 scale)
    {
        // Starts from the current local scale rather than one, so the result multiplies whatever
        // scale the transform already has.
        Vector3 scaleLocal = transform.localScale;
        ParticleSystem? system = transform.GetComponent<ParticleSystem>();

        if (system != null)
        {
            ParticleSystem.ShapeModule shape = system.shape;
            // Height effects
            if (scale.y > 6)
            {
                // A height above 6 takes precedence over width. Simulation slows by the current
                // local y divided by the height, so local y 1 and height 8 give an eighth of the
                // speed, and then all axes scale.
                ParticleSystem.MainModule main = system.main;
                main.simulationSpeed *= (scaleLocal.y / scale.y);
                scaleLocal.x *= scale.x;
                scaleLocal.z *= scale.z;
                scaleLocal.y *= scale.y;
            }

            // Width effects
            else if (scale.x >= 1.5 || scale.z >= 1.5)
            {
                if (system != null)
                {
                    // Wide pieces keep their transform scale and stretch only the emitter shape, x
                    // by the width and y by the depth.
                    Vector3 shapeScale = shape.scale;
                    shapeScale.x *= scale.x;
                    shapeScale.y *= scale.z;
                    shape.scale = shapeScale;
                }
            }

            // Tall objects but not wide
            else if (scale.y >= 2f)
            {
                if (system != null)
                {
                    ParticleSystem.MainModule main = system.main;
                    // Narrow pieces from 2 to 6 tall multiply the upper start lifetime and the
                    // shape's z by the height. Smaller narrow pieces leave particle systems
                    // untouched.
                    ParticleSystem.MinMaxCurve lifetime = main.startLifetime;
                    lifetime.constantMax *= scale.y;
                    main.startLifetime = lifetime;

                    Vector3 shapeScale = shape.scale;
                    shapeScale.z *= scale.y;
                    shape.scale = shapeScale;
                }
            }
        }
        else
        {
            scaleLocal.x *= scale.x;
            scaleLocal.z *= scale.z;
            scaleLocal.y *= scale.y;
        }

        transform.localScale = scaleLocal;
    }
}
