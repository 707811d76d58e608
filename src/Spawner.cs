/*
 * Builds a grid of volumetric light beams and drives their shared properties from demo UI
 * callbacks, as a singleton kept across scene loads. Each Change method stores one setting in a
 * field. It then either rebuilds every beam through GenerateBeams, for beam count and dynamic
 * occlusion, which decide what gets created, or reapplies settings through ApplyPropertiesToBeams.
 * GenerateBeams always ends in ApplyPropertiesToBeams, which ends in UpdateUI, so widgets are
 * rewritten from the fields after each change, clamping included. Random values are reseeded per
 * beam, so colors and speeds stay stable across reapplications.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VLB;
using VLB_Samples;

namespace VLB_Demos
{
    public class Spawner : MonoSingletonFromData<Spawner>
    {
        /// <summary>
        /// Values are dropdown indices; GetBeamCount maps each one to a grid size, and their order
        /// sets what GetMaxBeamCount can clamp to.
        /// </summary>
        enum BeamCount { Count1 = 0, Count9, Count36, Count64, Count100, Count1000, Count5000 }
        /// <summary>
        /// Index order matches the occlusion dropdown through ConvertDynamicOcclusionMode.
        /// </summary>
        enum DynamicOcclusionMode { Off = 0, Raycasting, DepthBuffer }

        /// <summary>
        /// Beams created by GenerateBeams; ClearBeams destroys them and empties the list.
        /// </summary>
        List<VolumetricLightBeam> m_Beams = new List<VolumetricLightBeam>();
        /// <summary>
        /// Copies of m_OtherGAOPrefab placed alongside the beams and destroyed together with them.
        /// </summary>
        List<GameObject> m_OtherGAOs = new List<GameObject>();

        BeamCount m_BeamCount = BeamCount.Count9;
        float m_RotationSpeed = 1.0f;
        bool m_DepthBlendEnabled = true;

        float m_NoiseIntensity = 0.5f;
        float m_NoiseScale = 0.5f;
        float m_NoiseVelocityAmount = 1.0f;

        float m_SpotAngle = 35f;
        float m_Intensity = 1.0f;
        float m_Range = 2.0f;
        float m_TruncRadius = 0.1f;
        float m_FresnelPow = 8f;
        AttenuationEquation m_Attenuation = AttenuationEquation.Quadratic;
        /// <summary>
        /// Frames that occlusion components wait between updates; set from a slider and rounded.
        /// </summary>
        int m_DynamicOcclusionSkippedFrames = 3;

        [SerializeField]
        GameObject m_OtherGAOPrefab = null;

        [SerializeField]
        CanvasGroup m_NoiseSubCanvas = null;

        [SerializeField]
        CanvasGroup m_DynamicOcclusionSubCanvas = null;

        [Header("Camera")]
        [SerializeField]
        Transform m_Camera = null;

        [SerializeField]
        Transform m_CamPosA = null;

        [SerializeField]
        Transform m_CamPosB = null;

        [Header("UI Elements")]
        [SerializeField]
        Dropdown m_UI_BeamCount;

        [SerializeField]
        Slider m_UI_RotationSpeed;

        [SerializeField]
        Dropdown m_UI_ColorMode;

        [SerializeField]
        Slider m_UI_Intensity;

        [SerializeField]
        Slider m_UI_SpotAngle;

        [SerializeField]
        Slider m_UI_TruncRadius;

        [SerializeField]
        Slider m_UI_Range;

        [SerializeField]
        Slider m_UI_FresnelPow;

        [SerializeField]
        Dropdown m_UI_Attenuation;

        [SerializeField]
        Dropdown m_UI_NoiseMode;

        [SerializeField]
        Slider m_UI_NoiseIntensity;

        [SerializeField]
        Slider m_UI_NoiseScale;

        [SerializeField]
        Slider m_UI_NoiseVelocityAmount;

        [SerializeField]
        Dropdown m_UI_OcclusionMode;

        [SerializeField]
        Slider m_UI_OcclusionSkippedFrames;

        /// <summary>
        /// Read by PerformancePrinter to show how many beams exist.
        /// </summary>
        public int beamsCount { get { return m_Beams.Count; } }

        /// <summary>
        /// Destroy is deferred to the end of the frame, but the lists are cleared at once, so the
        /// new beams never mix with the old ones.
        /// </summary>
        void ClearBeams()
        {
            foreach (var beam in m_Beams)
                Destroy(beam.gameObject);
            m_Beams.Clear();

            foreach (var other in m_OtherGAOs)
                Destroy(other);
            m_OtherGAOs.Clear();
        }

        /// <summary>
        /// A fixed seed makes the per-beam Y rotations in GenerateBeams repeat on every rebuild.
        /// </summary>
        static void ResetSeed()
        {
            Random.InitState(1986);
        }

        /// <summary>
        /// Maps to the attenuation dropdown index: Linear is 0, and any other value is 1.
        /// </summary>
        static int ConvertAttenuation(AttenuationEquation value)
        {
            return (value == AttenuationEquation.Linear) ? 0 : 1;
        }

        /// <summary>
        /// Index 0 gives Linear; every other index gives Quadratic.
        /// </summary>
        static AttenuationEquation ConvertAttenuation(int value)
        {
            return (value == 0) ? AttenuationEquation.Linear : AttenuationEquation.Quadratic;
        }

        /// <summary>
        /// Unknown modes fall back to index 0, Disabled.
        /// </summary>
        static int ConvertNoiseMode(NoiseMode value)
        {
            switch (value)
            {
                case NoiseMode.Disabled: return 0;
                case NoiseMode.WorldSpace: return 1;
                case NoiseMode.LocalSpace: return 2;
                default: return 0;
            }
        }

        /// <summary>
        /// Out-of-range indices fall back to Disabled.
        /// </summary>
        static NoiseMode ConvertNoiseMode(int value)
        {
            switch (value)
            {
                case 0: return NoiseMode.Disabled;
                case 1: return NoiseMode.WorldSpace;
                case 2: return NoiseMode.LocalSpace;
                default: return NoiseMode.Disabled;
            }
        }

        /// <summary>
        /// Unknown values fall back to index 0, Off, as in the noise mapping.
        /// </summary>
        static int ConvertDynamicOcclusionMode(DynamicOcclusionMode value)
        {
            switch (value)
            {
                case DynamicOcclusionMode.Off: return 0;
                case DynamicOcclusionMode.Raycasting: return 1;
                case DynamicOcclusionMode.DepthBuffer: return 2;
                default: return 0;
            }
        }

        static DynamicOcclusionMode ConvertDynamicOcclusionMode(int value)
        {
            switch (value)
            {
                case 0: return DynamicOcclusionMode.Off;
                case 1: return DynamicOcclusionMode.Raycasting;
                case 2: return DynamicOcclusionMode.DepthBuffer;
                default: return DynamicOcclusionMode.Off;
            }
        }

        /// <summary>
        /// Pushes the fields back into the widgets so they show the values actually applied, such
        /// as a beam count lowered by GetBeamCount.
        /// </summary>
        private void UpdateUI()
        {
            m_UI_BeamCount.value = (int)m_BeamCount;
            m_UI_RotationSpeed.value = m_RotationSpeed;
            m_UI_ColorMode.value = (int)m_ColorMode;
            m_UI_Intensity.value = m_Intensity;
            m_UI_SpotAngle.value = m_SpotAngle;
            m_UI_TruncRadius.value = m_TruncRadius;
            m_UI_Range.value = m_Range;
            m_UI_FresnelPow.value = m_FresnelPow;
            m_UI_Attenuation.value = ConvertAttenuation(m_Attenuation);

            m_UI_NoiseMode.value = ConvertNoiseMode(m_NoiseMode);
            m_UI_NoiseIntensity.value = m_NoiseIntensity;
            m_UI_NoiseScale.value = m_NoiseScale;
            m_UI_NoiseVelocityAmount.value = m_NoiseVelocityAmount;

            m_UI_OcclusionMode.value = ConvertDynamicOcclusionMode(m_DynamicOcclusionMode);
            m_UI_OcclusionSkippedFrames.value = m_DynamicOcclusionSkippedFrames;
        }

        /// <summary>
        /// Returns +1 or -1 with even odds, which picks a beam's spin direction.
        /// </summary>
        static float RandomSign()
        {
            return (Random.value < 0.5f) ? 1 : -1;
        }

        /// <summary>
        /// Caps the count by occlusion mode. Raycasting allows up to Count1000 on desktop and
        /// Count64 on mobile, and depth buffer allows Count100 and Count36. With occlusion off,
        /// Count5000 is allowed.
        /// </summary>
        BeamCount GetMaxBeamCount()
        {
            switch (m_DynamicOcclusionMode)
            {
                case DynamicOcclusionMode.Raycasting: return GlobalDemo.isMobile ? BeamCount.Count64  : BeamCount.Count1000;
                case DynamicOcclusionMode.DepthBuffer: return GlobalDemo.isMobile ? BeamCount.Count36 : BeamCount.Count100;
            }

            return BeamCount.Count5000;
        }

        void GetBeamCount(out int countX, out int countY)
        {
            // Clamps the stored choice in place so UpdateUI later shows it; for example, Count5000
            // with depth buffer on desktop becomes Count100, a 10 by 10 grid.
            m_BeamCount = (BeamCount)Mathf.Min((int)m_BeamCount, (int)GetMaxBeamCount());

            // Default for any value not matched below.
            countX = countY = 1;

            switch (m_BeamCount)
            {
                case BeamCount.Count1:
                    countX = 1;
                    countY = 1;
                    break;
                case BeamCount.Count9:
                    countX = 3;
                    countY = 3;
                    break;
                case BeamCount.Count36:
                    countX = 6;
                    countY = 6;
                    break;
                case BeamCount.Count64:
                    countX = 8;
                    countY = 8;
                    break;
                case BeamCount.Count100:
                    countX = 10;
                    countY = 10;
                    break;
                case BeamCount.Count1000:
                    countX = 40;
                    countY = 25;
                    break;
                case BeamCount.Count5000:
                    countX = 100;
                    countY = 50;
                    break;
            }
        }

        void GenerateBeams()
        {
            // Reseeds before creating beams so the random rotations repeat for the same grid.
            ResetSeed();
            ClearBeams();

            int countX, countY;
            GetBeamCount(out countX, out countY);

            // Grids over 500 beams, only Count1000 and Count5000, get half-size beams spread over
            // a wider area.
            int count = (countX * countY);
            float beamScale = (count > 500) ? 0.5f : 1f;

            float areaSizeX = (count > 500) ? 3.5f : 2.5f;
            float areaSizeZ = areaSizeX;

            for (int i = 0; i < countX; i++)
            {
                for (int j = 0; j < countY; j++)
                {
                    var component = new GameObject(string.Format("beam_{0}_{1}", i, j), typeof(VolumetricLightBeam), typeof(Rotater)).GetComponent<VolumetricLightBeam>();
                    // Spreads beams evenly from -area to +area on X and Z at height 1. With countX
                    // 3 and area 2.5, i values 0, 1 and 2 give -2.5, 0 and 2.5. A single row or
                    // column sits at 0.5 of the span, the center.
                    component.transform.position = new Vector3(Mathf.Lerp(-areaSizeX, areaSizeX, (countX > 1) ? (float)i / (countX - 1) : 0.5f), 1f, Mathf.Lerp(-areaSizeZ, areaSizeZ, (countY > 1) ? (float)j / (countY - 1) : 0.5f));
                    // The int overload of Random.Range yields whole degrees from 0 to 359.
                    component.transform.rotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
                    component.transform.localScale = Vector3.one * beamScale;

                    component.geomCap = true;

                    // Occlusion components are attached only here, at creation, which is why
                    // changing the occlusion mode regenerates all beams.
                    switch (m_DynamicOcclusionMode)
                    {
                        case DynamicOcclusionMode.Raycasting: component.gameObject.AddComponent<DynamicOcclusionRaycasting>(); break;
                        case DynamicOcclusionMode.DepthBuffer: component.gameObject.AddComponent<DynamicOcclusionDepthBuffer>(); break;
                    }

                    m_Beams.Add(component);
                }
            }

            // Places four prefab copies in a 2 by 2 square at plus or minus otherAreaSize. By
            // default that is half the beam area, with fixed sizes for 6, 8 and 10 columns.
            if (m_OtherGAOPrefab)
            {
                float otherAreaSize = 0.5f * areaSizeX;

                switch (countX)
                {
                    case 6: otherAreaSize = 0.945f; break;
                    case 8: otherAreaSize = 1.4f; break;
                    case 10: otherAreaSize = 1.1f; break;
                }

                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        var otherGAO = Instantiate(m_OtherGAOPrefab);
                        // i and j are 0 or 1, so each lerp lands on one end of the range.
                        otherGAO.transform.position = new Vector3(Mathf.Lerp(-otherAreaSize, otherAreaSize, (float)i / (2 - 1)), 1, Mathf.Lerp(-otherAreaSize, otherAreaSize, (float)j / (2 - 1)));

                        m_OtherGAOs.Add(otherGAO);
                    }
                }
            }

            // New beams receive their visual settings only here.
            ApplyPropertiesToBeams();
        }

        void Start()
        {
            // On mobile, caps the range slider at 3 and drops the last three beam count options.
            if (GlobalDemo.isMobile)
            {
                m_UI_Range.maxValue = 3f;

                // remove the three last options for beam count on mobile
                var options = m_UI_BeamCount.options;
                for (int i = 0; i < 3; i++)
                    options.RemoveAt(options.Count - 1);
                m_UI_BeamCount.options = options;
            }

            // Sets the sub-canvas state for the initial modes before the first build.
            UpdateSubCanvas();
            GenerateBeams();
        }

        void Update()
        {
            // Moves the camera each frame between two anchor transforms: m_CameraPosLerp of 0 sits
            // at A and 1 at B, and Lerp clamps values outside that range.
            m_Camera.transform.position = Vector3.Lerp(m_CamPosA.transform.position, m_CamPosB.transform.position, m_CameraPosLerp);
            m_Camera.transform.rotation = Quaternion.Lerp(m_CamPosA.transform.rotation, m_CamPosB.transform.rotation, m_CameraPosLerp);
        }

        void ApplyPropertiesToBeams()
        {
            ResetSeed();
            for (int i = 0; i < m_Beams.Count; i++)
            {
                var comp = m_Beams[i];
                // Reseeding by index gives beam i the same speed and colors on every call,
                // whichever setting changed.
                Random.InitState(i);

                // Scales the speed setting by a random whole number from 30 to 99 with a random
                // sign.
                comp.GetComponent<Rotater>().EulerSpeed = new Vector3(0, m_RotationSpeed * RandomSign() * Random.Range(30, 100), 0);

                comp.intensityGlobal = m_Intensity;
                comp.spotAngle = m_SpotAngle;
                comp.fallOffEnd = m_Range;
                comp.coneRadiusStart = m_TruncRadius;
                comp.fresnelPow = m_FresnelPow;
                comp.attenuationEquation = m_Attenuation;

                // The depth blend toggle maps to a distance of 2, or to 0 when off.
                comp.depthBlendDistance = m_DepthBlendEnabled ? 2.0f : 0.0f;

                comp.colorMode = m_ColorMode;

                // Only the active color mode gets fresh random values; the other color field is
                // left as it was.
                switch (m_ColorMode)
                {
                    case ColorMode.Flat: comp.color = GenerateRandomColorFlat(); break;
                    case ColorMode.Gradient: comp.colorGradient = GenerateRandomColorGradient(); break;
                }

                comp.noiseMode = m_NoiseMode;
                comp.noiseIntensity = m_NoiseIntensity;

                // Switches beams to local noise scale and velocity, the velocity being the global
                // noise velocity times the slider amount.
                comp.noiseScaleUseGlobal = false;
                comp.noiseScaleLocal = m_NoiseScale;

                comp.noiseVelocityUseGlobal = false;
                comp.noiseVelocityLocal = Config.Instance.globalNoiseVelocity * m_NoiseVelocityAmount;

                // Present only when GenerateBeams attached an occlusion component.
                var dynamicOcclusion = comp.gameObject.GetComponent<DynamicOcclusionAbstractBase>();
                if (dynamicOcclusion)
                    dynamicOcclusion.waitXFrames = m_DynamicOcclusionSkippedFrames;

                // Beams that do not track changes during play need this explicit update before new
                // values show.
                if (!comp.trackChangesDuringPlaytime)
                    comp.UpdateAfterManualPropertyChange();
            }

            UpdateUI();
        }

        static Color GenerateRandomColorFlat()
        {
            return new Color(Random.value, Random.value, Random.value, 1f);
        }

        /// <summary>
        /// Three color keys and three alpha keys at 0, 0.5 and 1, all random, drawn from the
        /// current per-beam seed.
        /// </summary>
        static Gradient GenerateRandomColorGradient()
        {
            var gradient = new Gradient();
            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(GenerateRandomColorFlat(), 0.0f), new GradientColorKey(GenerateRandomColorFlat(), 0.5f), new GradientColorKey(GenerateRandomColorFlat(), 1.0f) },
                new GradientAlphaKey[] { new GradientAlphaKey(Random.value, 0.0f), new GradientAlphaKey(Random.value, 0.5f), new GradientAlphaKey(Random.value, 1.0f) }
            );

            return gradient;
        }

        /// <summary>
        /// Runs an action on each beam, then pushes the update the same way ApplyPropertiesToBeams
        /// does.
        /// </summary>
        void ForeachBeam(System.Action<VolumetricLightBeam> lambda)
        {
            foreach (var light in m_Beams)
            {
                lambda(light);

                if (!light.trackChangesDuringPlaytime)
                    light.UpdateAfterManualPropertyChange();
            }
        }

        /// <summary>
        /// Camera blend factor read by Update; starts at 0, the A anchor.
        /// </summary>
        float m_CameraPosLerp;

        public void ChangeCameraPosLerp(float value)
        {
            m_CameraPosLerp = value;
        }

        /// <summary>
        /// The dropdown index is cast straight to BeamCount; GetBeamCount clamps it during the
        /// rebuild.
        /// </summary>
        public void ChangeCount(int value)
        {
            m_BeamCount = (BeamCount)value;
            GenerateBeams();
        }

        public void ChangeRotationSpeed(float value)
        {
            m_RotationSpeed = value;
            ApplyPropertiesToBeams();
        }

        public void ChangeColor(int value)
        {
            m_ColorMode = (ColorMode)value;
            ApplyPropertiesToBeams();
        }

        public void ChangeDepthBlend(bool enabled)
        {
            m_DepthBlendEnabled = enabled;
            ApplyPropertiesToBeams();
        }

        public void ChangeIntensity(float value)
        {
            m_Intensity = value;
            ApplyPropertiesToBeams();
        }

        public void ChangeSpotAngle(float value)
        {
            m_SpotAngle = value;
            ApplyPropertiesToBeams();
        }

        public void ChangeRange(float value)
        {
            m_Range = value;
            ApplyPropertiesToBeams();
        }

        public void ChangeTruncRadius(float value)
        {
            m_TruncRadius = value;
            ApplyPropertiesToBeams();
        }

        /// <summary>
        /// This callback sets the Fresnel power.
        /// </summary>
        public void ChangeThickness(float value)
        {
            m_FresnelPow = value;
            ApplyPropertiesToBeams();
        }

        public void ChangeAttenuation(int value)
        {
            m_Attenuation = ConvertAttenuation(value);
            ApplyPropertiesToBeams();
        }

        NoiseMode m_NoiseMode;

        /// <summary>
        /// Updates the noise sub-canvas before reapplying, so its controls follow the new mode.
        /// </summary>
        public void ChangeNoiseMode(int value)
        {
            m_NoiseMode = ConvertNoiseMode(value);
            UpdateSubCanvas();

            ApplyPropertiesToBeams();
        }

        /// <summary>
        /// Dims to half alpha and blocks input for a group whose mode is off; groups left
        /// unassigned are skipped.
        /// </summary>
        void UpdateSubCanvas()
        {
            if (m_NoiseSubCanvas)
            {
                m_NoiseSubCanvas.interactable = m_NoiseMode != NoiseMode.Disabled;
                m_NoiseSubCanvas.alpha = (m_NoiseMode == NoiseMode.Disabled) ? 0.5f : 1.0f;
            }

            if (m_DynamicOcclusionSubCanvas)
            {
                m_DynamicOcclusionSubCanvas.interactable = m_DynamicOcclusionMode != DynamicOcclusionMode.Off;
                m_DynamicOcclusionSubCanvas.alpha = (m_DynamicOcclusionMode == DynamicOcclusionMode.Off) ? 0.5f : 1.0f;
            }
        }

        public void ChangeNoiseIntensity(float value)
        {
            m_NoiseIntensity = value;
            ApplyPropertiesToBeams();
        }

        public void ChangeNoiseScale(float value)
        {
            m_NoiseScale = value;
            ApplyPropertiesToBeams();
        }

        public void ChangeNoiseVelocityAmount(float value)
        {
            m_NoiseVelocityAmount = value;
            ApplyPropertiesToBeams();
        }

        /// <summary>
        /// Starts at the enum's zero value and is set from the color dropdown index.
        /// </summary>
        ColorMode m_ColorMode;

        DynamicOcclusionMode m_DynamicOcclusionMode;
        public void ChangeDynamicOcclusion(int value)
        {
            m_DynamicOcclusionMode = ConvertDynamicOcclusionMode(value);
            UpdateSubCanvas();

            GenerateBeams(); // need to call this one again, as dynamic occlusion is applied "offline"
        }

        public void ChangeDynamicOcclusionSkippedFrames(float value)
        {
            // Rounds the slider value, so 2.6 becomes 3 frames.
            m_DynamicOcclusionSkippedFrames = Mathf.RoundToInt(value);
            ApplyPropertiesToBeams();
        }
    }
}
