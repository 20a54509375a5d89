/*
 * Sizes a fire effect attached to a prefab so that its flames, sparks, smoke and burn area fit the
 * prefab's bounds. GetScaler picks a subclass from the game object's components and name. The
 * constructor looks up the effect children under bid_fire. ScalePrefab then passes a reference
 * scale from GetRefScale to the subclass's ApplyScale for each effect. Subclasses decide how each
 * transform and particle system reacts to that scale, and may override GetRefScale or extend
 * ScalePrefab. The static texture helpers resample textures and are separate from the scaling.
 */
using System;
using UnityEngine;

namespace FireSpreads;
using static TreeBase;

// Used in Fire Prefabs to adjust for prefab-specific size differences
// This creates additional flames and other effects for the fire source based on the object. 
// Flames scale based on the width and height of the object. So the flame size for logs is going to different from a pickable_item for example.

public abstract class Scaler
{
    protected GameObject m_go;
    protected Transform m_fire;
    protected PrefabBounds m_bounds;
    protected Transform m_particles;
    protected Transform m_flames;
    protected Transform m_sparcs;
    protected Transform m_smokeSpawner;
    protected Transform m_warmth;
    protected Transform m_burn;
    protected Transform m_smoke;

    public abstract void ApplyScale(Transform transform, Vector3 scale);
    
    /// <summary>
    /// Children are found by exact name. Find returns null for a missing child, and m_fire and
    /// m_particles are dereferenced immediately, so those two must exist.
    /// </summary>
    public Scaler(GameObject go, PrefabBounds prefabBounds)
    {
        m_go = go;
        m_fire = go.transform.Find("bid_fire");
        m_bounds = prefabBounds;
        
        m_particles = m_fire.transform.Find("Particles");
        m_flames = m_particles.transform.Find("flames (1)");
        m_sparcs = m_particles.transform.Find("sparcs (1)");
        m_smokeSpawner = m_fire.transform.Find("SmokeSpawner");
        m_warmth = m_fire.transform.Find("FireWarmth");
        m_burn = m_fire.transform.Find("FireBurn");
        
        m_smoke = m_particles.transform.Find("smoke (1)");
    }

    public virtual void ApplyScaleRuntime(Transform transform, Vector3 scale)
    {
        ParticleSystem? system = transform.GetComponent<ParticleSystem>();
        Vector3 scaleLocal = Vector3.one;
        
        if (system != null)
        {
            ParticleSystem.MainModule main = system.main;
            scaleLocal.x *= scale.x;
            scaleLocal.y *= scale.y;
            scaleLocal.z *= scale.z;
            
            // Divides each axis of the constant start size by the matching scale axis, so a start
            // size of 2 with scale.x 4 becomes 0.5. Only the constant is read, and assigning it
            // back leaves a constant start size.
            main.startSizeX = main.startSizeX.constant / scale.x;
            main.startSizeY = main.startSizeY.constant / scale.y;
            main.startSizeZ = main.startSizeZ.constant / scale.z;
        }
    }
    
    public virtual Vector3 GetRefScale()
    {
        // The reference scale is the raw size of the prefab bounds on each axis.
        return new Vector3(m_bounds.m_bounds.size.x, m_bounds.m_bounds.size.y, m_bounds.m_bounds.size.z);
    }

    public static Texture2D ScaleTexture(Texture texture, int width, int height)
    {
        // Blits the source into a temporary render texture at the source size and reads it back
        // into a Texture2D that can be sampled on the CPU. The previously active render texture is
        // restored, and the temporaries are released or destroyed before returning.
        RenderTexture previous = RenderTexture.active;
        RenderTexture rt = RenderTexture.GetTemporary(texture.width, texture.height);
        RenderTexture.active = rt;
        Graphics.Blit(texture, rt);
        Texture2D transformedTexture = new Texture2D(texture.width, texture.height);
        transformedTexture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        transformedTexture.Apply();
        Texture2D result = ScaleTextureInt(transformedTexture, width, height);
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(rt);
        UnityEngine.Object.Destroy(transformedTexture);
        return result;
    }
    
    private static Texture2D ScaleTextureInt(Texture2D source, int targetWidth, int targetHeight)
    {
        Texture2D texture = new Texture2D(targetWidth, targetHeight, source.format, true);
        Color[] pixels = texture.GetPixels(0);
        float incX = (1.0f / targetWidth);
        float incY = (1.0f / targetHeight);
        // Each pixel index is split into a column (px % targetWidth) and a row (px / targetWidth),
        // then sampled bilinearly at normalized coordinates. With a 4x4 target, px 6 samples at u
        // 0.5, v 0.25.
        for (int px = 0; px < pixels.Length; px++) {
            pixels[px] = source.GetPixelBilinear(incX * ((float)px%targetWidth),
                incY * Mathf.Floor(px/targetWidth));
        }
        texture.SetPixels(pixels, 0);            
        texture.Apply();
        return texture;
    }

    public static Scaler GetScaler(GameObject go, PrefabBounds bounds)
    {
        // The order of checks decides the result: TreeLog first, then TreeBase, then WearNTear,
        // then a case-insensitive LOG in the name, and ScalerDestructible as the fallback. A
        // TreeLog with a sub-log prefab gets ScalerTreeLog; one without gets ScalerTreeLogHalf.
        if (go.GetComponent<TreeLog>() != null)
        {
            if (go.GetComponent<TreeLog>().m_subLogPrefab != null)
            {
                return new ScalerTreeLog(go, bounds);
            }

            return new ScalerTreeLogHalf(go, bounds);
        }

        if (go.GetComponent<TreeBase>() != null)
        {
            return new ScalerTreeBase(go, bounds);
        }

        if (go.GetComponent<WearNTear>() != null)
        {
            return new ScalerWNT(go, bounds);
        }
        if (go.name.ToUpper().Contains("LOG"))
        {
            return new ScalerTreeLog(go, bounds);
        }

        return new ScalerDestructible(go, bounds);
    }

    // This scales all the components and objects that need to be scaled.
    // The scale is the size of the parent GameObject prefab.
    public virtual void ScalePrefab()
    {
        Vector3 refScale = GetRefScale();
        // m_firescale first holds the reference scale and is then replaced by the flame
        // transform's resulting local scale.
        m_bounds.m_firescale = refScale;
        
        // Uses the smaller of the x and z sizes on all three axes, so the burn area is uniform.
        // Bounds of 4, 10, 2 give 2, 2, 2.
        float equalRadius = Mathf.Min(refScale.x, Mathf.Min(refScale.x, refScale.z));
        Vector3 equalScale = new Vector3(equalRadius, equalRadius, equalRadius);
        
        ApplyScale(m_flames, refScale);
        m_bounds.m_firescale = m_flames.transform.localScale;
        ApplyScale(m_smokeSpawner, refScale);
        var burnAoe = m_burn.GetComponent<Aoe>();
        // The burn Aoe's self-damage is set to zero before the burn area is scaled.
        burnAoe.m_damageSelf = 0;
        ApplyScale(m_burn, equalScale);
        ApplyScale(m_smoke, refScale);
        ApplyScale(m_sparcs, refScale);

        // Every particle renderer under the sparks object, nested ones included, gets the shared
        // burning color on its emission, color and main-texture properties.
        ParticleSystem[] sparcParticles = m_sparcs.GetComponentsInChildren<ParticleSystem>();
        foreach (var particle in sparcParticles)
        {
            var sparcRenderer = particle.GetComponent<ParticleSystemRenderer>();
            sparcRenderer.material.SetColor("_EmissionColor", FireController.s_burningColor);
            sparcRenderer.material.SetColor("_Color", FireController.s_burningColor);
            sparcRenderer.material.SetColor("_MainTex",FireController.s_burningColor);
        }
    }
}
