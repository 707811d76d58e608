// Stand-in for the volumetric light beam renderer plug-in (namespace VLB), which can't be had
// here: only the members the demo scripts call. It draws nothing.
using UnityEngine;

namespace VLB
{
    /// <summary>In the order the rendering-mode dropdown lists them.</summary>
    public enum RenderingMode { MultiPass, SinglePass, GPUInstancing }

    public class Config
    {
        public static Config Instance { get; } = new Config();

        public int sharedMeshSides;
        public int sharedMeshSegments;
        public Vector3 globalNoiseVelocity = new Vector3(0.07f, 0.18f, 0.05f);
        public RenderingMode actualRenderingMode;
    }

    public enum AttenuationEquation { Linear, Quadratic }
    public enum NoiseMode { Disabled, WorldSpace, LocalSpace }
    public enum ColorMode { Flat = 0, Gradient = 1 }

    public class VolumetricLightBeam : MonoBehaviour
    {
        public bool geomCap;
        public float intensityGlobal;
        public float spotAngle;
        public float fallOffEnd;
        public float coneRadiusStart;
        public float fresnelPow;
        public AttenuationEquation attenuationEquation;
        public float depthBlendDistance;
        public ColorMode colorMode;
        public Color color;
        public Gradient colorGradient;
        public NoiseMode noiseMode;
        public float noiseIntensity;
        public bool noiseScaleUseGlobal = true;
        public float noiseScaleLocal;
        public bool noiseVelocityUseGlobal = true;
        public Vector3 noiseVelocityLocal;
        public bool trackChangesDuringPlaytime;

        /// <summary>How often the geometry was rebuilt for changed properties.</summary>
        public int manualPropertyChanges { get; private set; }
        public void UpdateAfterManualPropertyChange() { manualPropertyChanges++; }
    }

    public class DynamicOcclusionAbstractBase : MonoBehaviour
    {
        public int waitXFrames;
    }

    public class DynamicOcclusionRaycasting : DynamicOcclusionAbstractBase { }
    public class DynamicOcclusionDepthBuffer : DynamicOcclusionAbstractBase { }

    public static class Noise3D
    {
        /// <summary>A device capability: true unless the host sets it false.</summary>
        public static bool isSupported = true;
    }
}
