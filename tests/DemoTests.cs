using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VLB;
using VLB_Demos;
using VLB_Demos.Example;
using VLB_Samples;
using Xunit;

// The engine stand-in's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DemoTests
{
    /// <summary>
    /// The same step as the host's k_FrameTime, 1/60 s.
    /// </summary>
    const float k_Frame = 1f / 60f;

    /// <summary>
    /// Engine.Clear runs first because it resets Application.platform to LinuxPlayer; setting the
    /// platform after it is what lets Build and Start see the requested one.
    /// </summary>
    static DemoScene StartScene(RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
    {
        Engine.Clear();
        Application.platform = platform;
        var scene = DemoScene.Build();
        Engine.Frame(k_Frame);
        return scene;
    }

    static T Field<T>(DemoScene scene, string name) { return DemoScene.Get<T>(scene.spawner, name); }
    /// <summary>
    /// Tests that need the beams from before a rebuild copy this list with ToList first, and fetch
    /// it again after a Change call.
    /// </summary>
    static List<VolumetricLightBeam> Beams(DemoScene scene) { return Field<List<VolumetricLightBeam>>(scene, "m_Beams"); }

    [Theory]
    [InlineData(RuntimePlatform.WebGLPlayer, 24, 5)]
    [InlineData(RuntimePlatform.Android, 12, 4)]
    [InlineData(RuntimePlatform.IPhonePlayer, 12, 4)]
    public void SharedMeshIsSetForThePlatform(RuntimePlatform platform, int sides, int segments)
    {
        // Zeroed first because Config.Instance outlives Engine.Clear, so values left by an earlier
        // test can't make this one pass.
        Config.Instance.sharedMeshSides = Config.Instance.sharedMeshSegments = 0;
        StartScene(platform);
        Assert.Equal((sides, segments), (Config.Instance.sharedMeshSides, Config.Instance.sharedMeshSegments));
    }

    [Theory]
    [InlineData(RuntimePlatform.LinuxPlayer, true)]
    [InlineData(RuntimePlatform.Android, false)]
    [InlineData(RuntimePlatform.IPhonePlayer, false)]
    [InlineData(RuntimePlatform.WebGLPlayer, false)]
    public void EscapeQuitsExceptOnAndroidIOSAndWebGL(RuntimePlatform platform, bool quits)
    {
        StartScene(platform);
        // A frame without the key shows that nothing quits on its own.
        Engine.Frame(k_Frame);
        Assert.False(Application.quitRequested);
        // The key is held only for the next frame, since Engine.Frame clears pressed keys after
        // OnGUI.
        Engine.PressKey(KeyCode.Escape);
        Engine.Frame(k_Frame);
        Assert.Equal(quits, Application.quitRequested);
    }

    [Fact]
    public void RootOfAPersistentChildSurvivesASceneUnload()
    {
        var scene = StartScene();
        // The printer sits on a child of Overlay, so its parent is the root that must survive.
        var overlay = PerformancePrinter.Instance.transform.parent.gameObject;
        Engine.UnloadScene();
        Assert.True(overlay);
        Assert.True(PerformancePrinter.Instance);
        // The notice is a root that was not kept, so UnloadScene marks it destroyed and its bool
        // conversion gives false.
        Assert.False(scene.noiseNotice);
    }

    [Fact]
    public void LaterSingletonCopyDestroysItsWholeGameObject()
    {
        StartScene();
        var first = PerformancePrinter.Instance;
        Assert.True(PerformancePrinter.Exists);

        // The second printer carries an extra CanvasGroup, so destroying only the component would
        // leave the object alive; Assert.False(copy) requires the whole GameObject to be gone
        // after the next frame.
        var copy = new GameObject("Second printer", typeof(CanvasGroup), typeof(PerformancePrinter));
        Engine.Frame(k_Frame);
        Assert.False(copy);
        Assert.Same(first, PerformancePrinter.Instance);
        // The first printer's object must still outlive a scene unload.
        Engine.UnloadScene();
        Assert.True(first.gameObject);

        // Clear destroys every object, kept ones included, and Exists must then report false.
        Engine.Clear();
        Assert.False(PerformancePrinter.Exists);
    }

    [Fact]
    public void OverlayShowsModeShaderBeamsAndTheAverageOfInstantRates()
    {
        var scene = StartScene();
        // 13 frames at 100 fps and 13 at 33.3 fps: their average is 66.7, frames over time 50.
        for (int i = 0; i < 26; i++)
            Engine.Frame(i % 2 == 0 ? 0.01f : 0.03f);
        // 67 is 66.7 rounded, and 15.0 ms is 1000 / 66.7, not the 20 ms mean of 0.01 s and 0.03 s.
        // The label ends with a newline, which Program trims before printing.
        Assert.Equal(string.Format("Rendering Mode: {0}\nShader Level: 50\n9 beam(s)\n67 fps (15.0 ms)\n", Config.Instance.actualRenderingMode), GUI.lastLabel);

        Object.Destroy(scene.spawner.gameObject);
        // Destroy is carried out only at the end of the first frame, whose OnGUI still counted
        // beams; the second frame draws without the spawner.
        Engine.Frame(k_Frame);
        Engine.Frame(k_Frame);
        Assert.DoesNotContain("beam(s)", GUI.lastLabel);
    }

    [Theory]
    [InlineData(RuntimePlatform.LinuxPlayer, 2, "MultiPass,SinglePass,GPUInstancing")]
    [InlineData(RuntimePlatform.IPhonePlayer, 1, "MultiPass,SinglePass")]
    public void ShaderModeDropdownSelectsTheActualMode(RuntimePlatform platform, int value, string options)
    {
        // Set before StartScene so that it is in place when the scene's first frame runs;
        // Config.Instance is static, so the value carries into later tests.
        Config.Instance.actualRenderingMode = RenderingMode.GPUInstancing;
        var dropdown = StartScene(platform).shaderMode;
        Assert.Equal(options, string.Join(",", dropdown.options.Select(o => o.text)));
        // On an iPhone GPUInstancing is not listed, so the expected selection is index 1,
        // SinglePass.
        Assert.Equal(value, dropdown.value);
    }

    [Fact]
    public void LabelsGetTheCommonStyle()
    {
        // labels[0] is the "Noise mode" label, the first one Build makes.
        var label = StartScene().labels[0];
        Assert.Equal((14, HorizontalWrapMode.Overflow, VerticalWrapMode.Overflow, TextAnchor.MiddleLeft, Color.black),
            (label.fontSize, label.horizontalOverflow, label.verticalOverflow, label.alignment, label.color));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void NoiseNoticeShowsWhere3DNoiseIsUnsupported(bool supported)
    {
        Noise3D.isSupported = supported;
        var scene = StartScene();
        // Restored right after the build because the value is static; the asserts below only read
        // what the first frame produced.
        Noise3D.isSupported = true;
        Assert.Equal(supported, Field<Dropdown>(scene, "m_UI_NoiseMode").interactable);
        Assert.Equal(!supported, scene.noiseNotice.activeSelf);
    }

    [Fact]
    public void StartBuildsNineBeamsWithSeededYawAndFourCornerCopies()
    {
        var scene = StartScene();
        var beams = Beams(scene).ToList();
        Assert.Equal(9, beams.Count);
        // A 3 by 3 grid at y = 1 running from -2.5 to 2.5 on X and Z: beam 0 is one corner and
        // beam 8 the opposite one, with 2.5 between neighbours.
        Assert.Equal(new Vector3(-2.5f, 1, -2.5f), beams[0].transform.position);
        Assert.Equal(new Vector3(2.5f, 1, 2.5f), beams[8].transform.position);
        Assert.All(beams, b => Assert.True(b.geomCap));
        Assert.NotEqual(beams[0].transform.rotation, beams[1].transform.rotation);
        // The four copies of the other prefab sit halfway to the corners, at ±1.25.
        Assert.Equal(new[] { new Vector3(-1.25f, 1, -1.25f), new Vector3(-1.25f, 1, 1.25f), new Vector3(1.25f, 1, -1.25f), new Vector3(1.25f, 1, 1.25f) },
            Field<List<GameObject>>(scene, "m_OtherGAOs").Select(o => o.transform.position));

        // Seed 7 is set before rebuilding at index 1, which is also 9 beams; equal rotations
        // afterwards mean the first nine beams were drawn from seed 7 too.
        Random.InitState(7);
        scene.spawner.ChangeCount(1);
        // A zero-length frame carries out the pending Destroy calls without any Rotater turning
        // the new beams.
        Engine.Frame(0);
        Assert.Equal(beams.Select(b => b.transform.rotation), Beams(scene).Select(b => b.transform.rotation));
        // The rebuild destroyed all of the old beams.
        Assert.All(beams, b => Assert.False(b));
    }

    /// <summary>
    /// Index 4 gives 100 beams spanning ±2.5 at full scale; index 5 gives 1000 beams spanning ±3.5
    /// at half scale.
    /// </summary>
    [Theory]
    [InlineData(4, 100, 2.5f, 1f)]
    [InlineData(5, 1000, 3.5f, 0.5f)]
    public void BeamsAbove500AreHalfScaleOverAWiderArea(int index, int count, float area, float scale)
    {
        var scene = StartScene();
        scene.spawner.ChangeCount(index);
        var beams = Beams(scene);
        Assert.Equal(count, beams.Count);
        Assert.Equal(new Vector3(-area, 1, -area), beams[0].transform.position);
        Assert.Equal(new Vector3(area, 1, area), beams[count - 1].transform.position);
        Assert.Equal(Vector3.one * scale, beams[0].transform.localScale);
    }

    [Theory]
    [InlineData(RuntimePlatform.LinuxPlayer, 7, "5000", 1f)]
    [InlineData(RuntimePlatform.Android, 4, "64", 3f)]
    public void MobileDropsTheThreeHighestCountsAndShortensTheRange(RuntimePlatform platform, int options, string last, float rangeMax)
    {
        var scene = StartScene(platform);
        var countOptions = Field<Dropdown>(scene, "m_UI_BeamCount").options;
        Assert.Equal((options, last), (countOptions.Count, countOptions.Last().text));
        Assert.Equal(rangeMax, Field<Slider>(scene, "m_UI_Range").maxValue);
    }

    [Fact]
    public void PropertiesApplyToEveryBeamRefreshAndPushBackToTheControls()
    {
        var scene = StartScene();
        var spawner = scene.spawner;
        var colors = Beams(scene).Select(b => b.color).ToList();
        // Read before the changes, since each of the seven Change calls below must refresh beam 8
        // exactly once, hence refreshes + 7.
        int refreshes = Beams(scene)[8].manualPropertyChanges;
        Assert.Equal(2f, Beams(scene)[8].depthBlendDistance);

        spawner.ChangeIntensity(2.5f);
        spawner.ChangeSpotAngle(50);
        spawner.ChangeRange(4);
        spawner.ChangeTruncRadius(0.3f);
        spawner.ChangeThickness(3);
        spawner.ChangeAttenuation(0);
        // Turning depth blend off takes the distance from 2 to 0.
        spawner.ChangeDepthBlend(false);
        Assert.All(Beams(scene), b => Assert.Equal((2.5f, 50f, 4f, 0.3f, 3f, AttenuationEquation.Linear, 0f),
            (b.intensityGlobal, b.spotAngle, b.fallOffEnd, b.coneRadiusStart, b.fresnelPow, b.attenuationEquation, b.depthBlendDistance)));
        Assert.Equal(refreshes + 7, Beams(scene)[8].manualPropertyChanges);
        // The new values are pushed back into the controls; attenuation index 0 is Linear.
        Assert.Equal((2.5f, 3f, 0), (Field<Slider>(scene, "m_UI_Intensity").value, Field<Slider>(scene, "m_UI_FresnelPow").value, Field<Dropdown>(scene, "m_UI_Attenuation").value));

        // Each beam keeps its own colours: the gradient starts with the beam's flat colour.
        Assert.Equal(colors, Beams(scene).Select(b => b.color));
        Assert.NotEqual(colors[0], colors[1]);
        spawner.ChangeColor(1);
        // Beam 1 is checked because colours 0 and 1 differ, which shows that the gradient start is
        // taken per beam.
        var gradient = Beams(scene)[1].colorGradient;
        Assert.Equal(ColorMode.Gradient, Beams(scene)[1].colorMode);
        Assert.Equal(new[] { 0f, 0.5f, 1f }, gradient.colorKeys.Select(k => k.time));
        Assert.Equal(3, gradient.alphaKeys.Length);
        Assert.Equal(colors[1], gradient.colorKeys[0].color);
        Assert.Equal(1, Field<Dropdown>(scene, "m_UI_ColorMode").value);
    }

    [Fact]
    public void NoiseSettingsApplyAndUnknownModesFallBackToDisabled()
    {
        var scene = StartScene();
        var panel = Field<CanvasGroup>(scene, "m_NoiseSubCanvas");
        Assert.Equal((0.5f, false), (panel.alpha, panel.interactable));

        // Index 2 is LocalSpace; setting a local scale and velocity also clears the two use-global
        // flags.
        scene.spawner.ChangeNoiseMode(2);
        scene.spawner.ChangeNoiseIntensity(0.8f);
        scene.spawner.ChangeNoiseScale(0.3f);
        scene.spawner.ChangeNoiseVelocityAmount(2);
        var beam = Beams(scene)[3];
        Assert.Equal((NoiseMode.LocalSpace, 0.8f, false, 0.3f, false), (beam.noiseMode, beam.noiseIntensity, beam.noiseScaleUseGlobal, beam.noiseScaleLocal, beam.noiseVelocityUseGlobal));
        // (0.07, 0.18, 0.05) times 2 is (0.14, 0.36, 0.10).
        Assert.Equal(Config.Instance.globalNoiseVelocity * 2, beam.noiseVelocityLocal);
        Assert.Equal((1f, true, 2), (panel.alpha, panel.interactable, Field<Dropdown>(scene, "m_UI_NoiseMode").value));

        // Index 7 is beyond the three modes and must fall back to Disabled, dimming the panel to
        // 0.5 and locking it again.
        scene.spawner.ChangeNoiseMode(7);
        Assert.Equal(NoiseMode.Disabled, Beams(scene)[3].noiseMode);
        Assert.Equal((0.5f, false, 0), (panel.alpha, panel.interactable, Field<Dropdown>(scene, "m_UI_NoiseMode").value));
    }

    [Fact]
    public void OcclusionRebuildsTheBeamsWithItsComponentAndSkippedFrames()
    {
        var scene = StartScene();
        var panel = Field<CanvasGroup>(scene, "m_DynamicOcclusionSubCanvas");
        Assert.Equal((0.5f, false), (panel.alpha, panel.interactable));

        scene.spawner.ChangeDynamicOcclusion(2);
        // 4.6 skipped frames is expected to become 5, both on every beam and on the slider.
        scene.spawner.ChangeDynamicOcclusionSkippedFrames(4.6f);
        Assert.All(Beams(scene), b => Assert.Equal(5, b.GetComponent<DynamicOcclusionDepthBuffer>().waitXFrames));
        Assert.Equal((1f, true, 5f, 2), (panel.alpha, panel.interactable, Field<Slider>(scene, "m_UI_OcclusionSkippedFrames").value, Field<Dropdown>(scene, "m_UI_OcclusionMode").value));

        // Switching the mode keeps the skipped frames, so the raycasting component gets 5 as well.
        scene.spawner.ChangeDynamicOcclusion(1);
        Assert.All(Beams(scene), b => Assert.Equal(5, b.GetComponent<DynamicOcclusionRaycasting>().waitXFrames));
        scene.spawner.ChangeDynamicOcclusion(0);
        Assert.Null(Beams(scene)[0].GetComponent<DynamicOcclusionAbstractBase>());
        Assert.Equal((0.5f, false), (panel.alpha, panel.interactable));
    }

    /// <summary>
    /// Each case starts from 5000 beams at index 6. Raycasting caps the desktop at 1000 (index 5)
    /// and Android at 64 (index 3); the depth buffer caps them at 100 (index 4) and 36 (index 2);
    /// mode 9 is no known mode and leaves 5000 beams.
    /// </summary>
    [Theory]
    [InlineData(RuntimePlatform.LinuxPlayer, 1, 1000, 5)]
    [InlineData(RuntimePlatform.LinuxPlayer, 2, 100, 4)]
    [InlineData(RuntimePlatform.Android, 1, 64, 3)]
    [InlineData(RuntimePlatform.Android, 2, 36, 2)]
    [InlineData(RuntimePlatform.LinuxPlayer, 9, 5000, 6)]
    public void OcclusionCapsTheBeamCount(RuntimePlatform platform, int mode, int count, int shown)
    {
        var scene = StartScene(platform);
        scene.spawner.ChangeCount(6);
        scene.spawner.ChangeDynamicOcclusion(mode);
        Assert.Equal(count, Beams(scene).Count);
        Assert.Equal(shown, Field<Dropdown>(scene, "m_UI_BeamCount").value);
    }

    [Fact]
    public void CameraSitsBetweenTheAnchorsAtTheChosenFraction()
    {
        var scene = StartScene();
        // A quarter of the way from A (0, 2, -8) to B (6, 7, -4): x = 0 + 0.25·6 = 1.5, y = 2 +
        // 0.25·5 = 3.25, z = -8 + 0.25·4 = -7.
        scene.spawner.ChangeCameraPosLerp(0.25f);
        // A frame runs before the camera is read.
        Engine.Frame(k_Frame);
        var camera = Field<Transform>(scene, "m_Camera");
        Assert.Equal(new Vector3(1.5f, 3.25f, -7f), camera.position);
        Assert.Equal(Quaternion.Lerp(Field<Transform>(scene, "m_CamPosA").rotation, Field<Transform>(scene, "m_CamPosB").rotation, 0.25f), camera.rotation);
    }

    [Fact]
    public void EachBeamTurnsAboutYAtItsOwnSpeed()
    {
        var scene = StartScene();
        scene.spawner.ChangeRotationSpeed(2);
        var beams = Beams(scene);
        // The start rotations are taken after the speed change and before any frame runs.
        var start = beams.Select(b => b.transform.rotation).ToList();
        for (int i = 0; i < 30; i++)
            Engine.Frame(k_Frame);

        var speeds = beams.Select(b => b.GetComponent<Rotater>().EulerSpeed).ToList();
        // Each speed is about Y only, with a magnitude from 60 up to 200 degrees per second at
        // factor 2, and not all beams share one speed.
        Assert.All(speeds, s => Assert.True(s.x == 0 && s.z == 0 && System.Math.Abs(s.y) >= 60 && System.Math.Abs(s.y) < 200));
        Assert.True(speeds.Select(s => s.y).Distinct().Count() > 1);
        for (int i = 0; i < beams.Count; i++)
        {
            // 30 frames of 1/60 s make 0.5 s, and turns about one axis add up, so one turn of
            // speed·0.5 degrees matches the thirty small ones to 3 decimals in y and w.
            var expected = start[i] * Quaternion.Euler(0, speeds[i].y * 0.5f, 0);
            Assert.Equal(expected.y, beams[i].transform.rotation.y, 3);
            Assert.Equal(expected.w, beams[i].transform.rotation.w, 3);
        }
    }
}
