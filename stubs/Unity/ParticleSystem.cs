// Stand-in for the Unity engine's particle system as plain data: its modules are structs that write through to the
// system, as in Unity, and its settings live in serialized fields, so Instantiate copies them. Nothing is simulated.
using System;

namespace UnityEngine;

public enum ParticleSystemSimulationSpace
{
    Local,
    World,
    Custom,
}

/// <summary>
/// Only four of Unity's shape types, each with Unity's own value. Unity's other shapes, including
/// those numbered 1 and 3, have no member here.
/// </summary>
public enum ParticleSystemShapeType
{
    Sphere = 0,
    Hemisphere = 2,
    Cone = 4,
    Box = 5,
}

public class ParticleSystem : Component
{
    // Unity's defaults
    [SerializeField] private MinMaxCurve m_startSizeX = 1f, m_startSizeY = 1f, m_startSizeZ = 1f, m_startLifetime = 5f;
    [SerializeField] private ParticleSystemSimulationSpace m_simulationSpace;
    [SerializeField] private float m_simulationSpeed = 1f;
    [SerializeField] private int m_maxParticles = 1000;
    [SerializeField] private Vector3 m_shapeScale = Vector3.one;
    [SerializeField] private ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
    [SerializeField] private bool m_emissionEnabled = true;
    [SerializeField] private MinMaxCurve m_rateOverTime = 10f;
    [SerializeField] private bool m_colorEnabled;
    [SerializeField] private Gradient m_gradient = new Gradient();
    [SerializeField] private Color m_color = Color.white;
    [SerializeField] private bool m_rotationEnabled;
    [SerializeField] private MinMaxCurve m_rotationX, m_rotationY, m_rotationZ;

    public MainModule main => new MainModule { m_system = this };
    public ShapeModule shape => new ShapeModule { m_system = this };
    public EmissionModule emission => new EmissionModule { m_system = this };
    public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule { m_system = this };
    public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule { m_system = this };

    public struct MainModule
    {
        internal ParticleSystem m_system;

        // as in Unity, startSize is startSizeX
        public MinMaxCurve startSize
        {
            get => m_system.m_startSizeX;
            set => m_system.m_startSizeX = value;
        }

        public MinMaxCurve startSizeX
        {
            get => m_system.m_startSizeX;
            set => m_system.m_startSizeX = value;
        }

        public MinMaxCurve startSizeY
        {
            get => m_system.m_startSizeY;
            set => m_system.m_startSizeY = value;
        }

        public MinMaxCurve startSizeZ
        {
            get => m_system.m_startSizeZ;
            set => m_system.m_startSizeZ = value;
        }

        public MinMaxCurve startLifetime
        {
            get => m_system.m_startLifetime;
            set => m_system.m_startLifetime = value;
        }

        public ParticleSystemSimulationSpace simulationSpace
        {
            get => m_system.m_simulationSpace;
            set => m_system.m_simulationSpace = value;
        }

        public float simulationSpeed
        {
            get => m_system.m_simulationSpeed;
            set => m_system.m_simulationSpeed = value;
        }

        public int maxParticles
        {
            get => m_system.m_maxParticles;
            set => m_system.m_maxParticles = value;
        }
    }

    public struct ShapeModule
    {
        internal ParticleSystem m_system;

        public Vector3 scale
        {
            get => m_system.m_shapeScale;
            set => m_system.m_shapeScale = value;
        }

        public ParticleSystemShapeType shapeType
        {
            get => m_system.m_shapeType;
            set => m_system.m_shapeType = value;
        }
    }

    public struct EmissionModule
    {
        internal ParticleSystem m_system;

        public bool enabled
        {
            get => m_system.m_emissionEnabled;
            set => m_system.m_emissionEnabled = value;
        }

        public MinMaxCurve rateOverTime
        {
            get => m_system.m_rateOverTime;
            set => m_system.m_rateOverTime = value;
        }
    }

    public struct ColorOverLifetimeModule
    {
        internal ParticleSystem m_system;

        public bool enabled
        {
            get => m_system.m_colorEnabled;
            set => m_system.m_colorEnabled = value;
        }

        // kept on the system as a gradient and a colour, so that Instantiate deep-copies the gradient
        public MinMaxGradient color
        {
            get => new MinMaxGradient { gradient = m_system.m_gradient, color = m_system.m_color };
            set
            {
                m_system.m_gradient = value.gradient;
                m_system.m_color = value.color;
            }
        }
    }

    public struct RotationOverLifetimeModule
    {
        internal ParticleSystem m_system;

        public bool enabled
        {
            get => m_system.m_rotationEnabled;
            set => m_system.m_rotationEnabled = value;
        }

        public MinMaxCurve x
        {
            get => m_system.m_rotationX;
            set => m_system.m_rotationX = value;
        }

        public MinMaxCurve y
        {
            get => m_system.m_rotationY;
            set => m_system.m_rotationY = value;
        }

        public MinMaxCurve z
        {
            get => m_system.m_rotationZ;
            set => m_system.m_rotationZ = value;
        }
    }

    // constant mode only: constant and constantMax are one value, as in Unity
    [Serializable]
    public struct MinMaxCurve
    {
        [SerializeField] private float m_constantMax;

        public MinMaxCurve(float constant)
        {
            m_constantMax = constant;
        }

        public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

        public float constant
        {
            get => m_constantMax;
            set => m_constantMax = value;
        }

        public float constantMax
        {
            get => m_constantMax;
            set => m_constantMax = value;
        }
    }

    [Serializable]
    public struct MinMaxGradient
    {
        public Gradient gradient;
        public Color color;

        public MinMaxGradient(Gradient gradient)
        {
            this.gradient = gradient;
            color = Color.white;
        }
    }
}

public struct GradientColorKey
{
    public Color color;
    public float time;

    public GradientColorKey(Color color, float time)
    {
        this.color = color;
        this.time = time;
    }
}

public struct GradientAlphaKey
{
    public float alpha;
    public float time;

    public GradientAlphaKey(float alpha, float time)
    {
        this.alpha = alpha;
        this.time = time;
    }
}

[Serializable]
public class Gradient
{
    // Unity's default: white, opaque
    [SerializeField] private GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
    [SerializeField] private GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

    public GradientColorKey[] colorKeys
    {
        get => (GradientColorKey[])m_colorKeys.Clone();
        set => m_colorKeys = (GradientColorKey[])value.Clone();
    }

    public GradientAlphaKey[] alphaKeys
    {
        get => (GradientAlphaKey[])m_alphaKeys.Clone();
        set => m_alphaKeys = (GradientAlphaKey[])value.Clone();
    }

    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
    {
        this.colorKeys = colorKeys;
        this.alphaKeys = alphaKeys;
    }
}
