// The host's part of the demo, which Unity's player does in the real scene: builds the scene in
// code, runs its frames, takes typed commands and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using VLB;
using VLB_Samples;

namespace VLB_Demos.Example
{
    /// <summary>
    /// The demo scene, built as Unity would load it.
    /// </summary>
    public class DemoScene
    {
        /// <summary>
        /// The Spawner component that holds the demo's state; Set in Build fills its private fields
        /// and Get in Print reads them back, so the names used there must match the Spawner's field
        /// names exactly.
        /// </summary>
        public Spawner spawner;
        /// <summary>
        /// Starts with every RenderingMode name in declaration order; Main prints its selected
        /// index and option count after the first frame.
        /// </summary>
        public Dropdown shaderMode;
        /// <summary>
        /// The object handed to ToggleNoise as m_ToShow; Main prints whether it is active.
        /// </summary>
        public GameObject noiseNotice;
        /// <summary>
        /// Every label made by Control, in creation order; the "Noise mode" dropdown is the first
        /// Control call, so labels[0] is its label, whose style Main prints.
        /// </summary>
        public List<Text> labels = new List<Text>();

        public static DemoScene Build()
        {
            var scene = new DemoScene();
            // Passing the type to the constructor adds the component inside it, so GlobalDemo's
            // Awake and OnEnable run on this line.
            new GameObject("GlobalDemo", typeof(GlobalDemo));

            // A child object, so that its root is what persists.
            var printer = new GameObject("PerformancePrinter");
            // The parent is set before the component is added, so PerformancePrinter's Awake and
            // OnEnable already find Overlay as transform.root.
            printer.transform.parent = new GameObject("Overlay").transform;
            printer.AddComponent<PerformancePrinter>();

            scene.spawner = new GameObject("Spawner").AddComponent<Spawner>();
            // Made before the field table because the same dropdown goes to the spawner as
            // m_UI_NoiseMode and to ToggleNoise as m_ToDisable.
            var noiseMode = scene.Control<Dropdown>("Noise mode", "Disabled", "World space", "Local space");
            // Keys are names of non-public instance fields on Spawner. Field gives null for a name
            // it doesn't find, so a misspelt key ends in a NullReferenceException in Set. A value
            // whose type doesn't fit the field makes SetValue throw ArgumentException. The beam
            // count options sit at indexes 0 to 6, so index 6 is "5000".
            var fields = new Dictionary<string, object>
            {
                { "m_OtherGAOPrefab", new GameObject("Other prefab") },
                { "m_NoiseSubCanvas", new GameObject("Noise panel").AddComponent<CanvasGroup>() },
                { "m_DynamicOcclusionSubCanvas", new GameObject("Occlusion panel").AddComponent<CanvasGroup>() },
                { "m_Camera", new GameObject("Camera").transform },
                { "m_CamPosA", Anchor("Camera position A", new Vector3(0, 2, -8), Quaternion.Euler(10, 0, 0)) },
                { "m_CamPosB", Anchor("Camera position B", new Vector3(6, 7, -4), Quaternion.Euler(50, -40, 0)) },
                { "m_UI_BeamCount", scene.Control<Dropdown>("Beam count", "1", "9", "36", "64", "100", "1000", "5000") },
                { "m_UI_RotationSpeed", scene.Control<Slider>("Rotation speed") },
                { "m_UI_ColorMode", scene.Control<Dropdown>("Color", "Flat", "Gradient") },
                { "m_UI_Intensity", scene.Control<Slider>("Intensity") },
                { "m_UI_SpotAngle", scene.Control<Slider>("Spot angle") },
                { "m_UI_TruncRadius", scene.Control<Slider>("Trunc radius") },
                { "m_UI_Range", scene.Control<Slider>("Range") },
                { "m_UI_FresnelPow", scene.Control<Slider>("Thickness") },
                { "m_UI_Attenuation", scene.Control<Dropdown>("Attenuation", "Linear", "Quadratic") },
                { "m_UI_NoiseMode", noiseMode },
                { "m_UI_NoiseIntensity", scene.Control<Slider>("Noise intensity") },
                { "m_UI_NoiseScale", scene.Control<Slider>("Noise scale") },
                { "m_UI_NoiseVelocityAmount", scene.Control<Slider>("Noise velocity") },
                { "m_UI_OcclusionMode", scene.Control<Dropdown>("Occlusion", "Off", "Raycasting", "Depth buffer") },
                { "m_UI_OcclusionSkippedFrames", scene.Control<Slider>("Skipped frames") },
            };
            // No conversion is done, so each value must already be of its field's type.
            foreach (var field in fields)
                Set(scene.spawner, field.Key, field.Value);

            // Enum.GetNames gives MultiPass, SinglePass and GPUInstancing at indexes 0, 1 and 2.
            scene.shaderMode = scene.Control<Dropdown>("Rendering mode", Enum.GetNames(typeof(RenderingMode)));
            // Added after the options are filled, so its Awake and OnEnable see the whole list.
            scene.shaderMode.gameObject.AddComponent<ShaderModeDropdown>();

            var toggleNoise = new GameObject("Noise support").AddComponent<ToggleNoise>();
            Set(toggleNoise, "m_ToDisable", noiseMode);
            // The assignment stores the notice in the scene and passes the same object to
            // ToggleNoise in one step.
            Set(toggleNoise, "m_ToShow", scene.noiseNotice = new GameObject("3D noise is not supported"));
            return scene;
        }

        /// <summary>
        /// A control with its label as a child, and the dropdown's options.
        /// </summary>
        T Control<T>(string name, params string[] options) where T : Component
        {
            // The control gets its label as a child; for a Slider the options array is empty and
            // is ignored.
            var control = new GameObject(name).AddComponent<T>();
            // The GameObject constructor adds Text before CommonPropertiesLabel, so that script's
            // Awake finds Text on its object; the parent is set only afterwards, so during Awake
            // the label is still a root.
            var label = new GameObject(name + " label", typeof(Text), typeof(CommonPropertiesLabel));
            label.transform.parent = control.transform;
            labels.Add(label.GetComponent<Text>());
            if (control is Dropdown dropdown)
                dropdown.options = options.Select(o => new Dropdown.OptionData(o)).ToList();
            return control;
        }

        /// <summary>
        /// A bare transform that only marks a camera pose; nothing renders it.
        /// </summary>
        static Transform Anchor(string name, Vector3 position, Quaternion rotation)
        {
            var anchor = new GameObject(name).transform;
            anchor.position = position;
            anchor.rotation = rotation;
            return anchor;
        }

        /// <summary>
        /// Private serialized fields, read and set as Unity's loader and inspector do.
        /// </summary>
        public static T Get<T>(object target, string field) { return (T)Field(target, field).GetValue(target); }
        static void Set(object target, string field, object value) { Field(target, field).SetValue(target, value); }
        /// <summary>
        /// Only non-public instance fields are searched, so a public field, or a private one
        /// declared on a base class, gives null.
        /// </summary>
        static FieldInfo Field(object target, string field) { return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic); }
    }

    static class Program
    {
        /// <summary>
        /// One frame of a 60 fps player, about 16.7 ms, so "frames 30" advances half a second of
        /// game time.
        /// </summary>
        const float k_FrameTime = 1f / 60f;

        static void Main(string[] args)
        {
            // The invariant culture makes printed floats use a point, and lets Convert.ChangeType
            // read "2.5" the same way on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // Enum.TryParse writes straight into the Application.platform field and is
            // case-sensitive, so "Android" selects that platform and "android" prints the list;
            // with no argument the platform stays LinuxPlayer.
            if (args.Length > 0 && !Enum.TryParse(args[0], out Application.platform))
            {
                Console.WriteLine("Unknown platform {0}; one of: {1}", args[0], string.Join(", ", Enum.GetNames(typeof(RuntimePlatform))));
                return;
            }

            var scene = DemoScene.Build();
            // One frame runs every Start, which fills Config and the controls that the next line
            // prints.
            Engine.Frame(k_FrameTime);
            var label = scene.labels[0];
            Console.WriteLine("Config: {0} sides, {1} segments; rendering mode dropdown at {2} of {3} options; noise control {4}, notice {5}; labels size {6}, {7}/{8}, {9}, {10}",
                Config.Instance.sharedMeshSides, Config.Instance.sharedMeshSegments, scene.shaderMode.value, scene.shaderMode.options.Count,
                DemoScene.Get<Dropdown>(scene.spawner, "m_UI_NoiseMode").interactable ? "unlocked" : "locked", scene.noiseNotice.activeSelf ? "shown" : "hidden",
                label.fontSize, label.horizontalOverflow, label.verticalOverflow, label.alignment, label.color);
            Print(scene);

            // Stops when a frame has called Application.Quit, or when ReadLine returns null at the
            // end of input.
            for (string line; !Application.quitRequested && (line = Console.ReadLine()) != null;)
            {
                // RemoveEmptyEntries tolerates repeated spaces, and a blank line is skipped
                // without running a frame.
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;

                // Each accepted command runs one frame by default, so "key Escape" is seen by that
                // frame's Update and released at its end.
                int frames = 1;
                // Any public Spawner method whose name starts with "Change" becomes a command:
                // "ChangeIntensity 2.5" converts "2.5" to the method's first parameter type and
                // calls it, and a bool parameter takes "true" or "false".
                var change = words[0].StartsWith("Change") ? typeof(Spawner).GetMethod(words[0]) : null;
                try
                {
                    // Every command is exactly one name and one value.
                    if (words.Length != 2)
                        throw new FormatException();
                    // "frames 0" prints the state without advancing; a number too large for int
                    // raises OverflowException, which is caught below.
                    if (words[0] == "frames")
                        frames = int.Parse(words[1]);
                    else if (words[0] == "key")
                        Engine.PressKey(Enum.Parse<KeyCode>(words[1]));
                    else if (change != null)
                        change.Invoke(scene.spawner, new[] { Convert.ChangeType(words[1], change.GetParameters()[0].ParameterType) });
                    else
                        throw new FormatException();
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    // Only parse failures are caught here; a rejected line runs no frame and
                    // prints nothing more.
                    Console.WriteLine("Unknown command or value: {0} (try ChangeCount 6, frames 30 or key Escape)", line.Trim());
                    continue;
                }

                for (int i = 0; i < frames; i++)
                    Engine.Frame(k_FrameTime);
                Print(scene);
            }
            Console.WriteLine(Application.quitRequested ? "The application quit." : "End of input.");
        }

        /// <summary>
        /// GUI.lastLabel holds the text of the last OnGUI Label call, so at least one frame must
        /// have run first; TrimEnd drops its trailing newline.
        /// </summary>
        static void Print(DemoScene scene)
        {
            Console.WriteLine(GUI.lastLabel.TrimEnd());

            var beams = DemoScene.Get<List<VolumetricLightBeam>>(scene.spawner, "m_Beams");
            // The first beam stands for all of them; the count dropdown has no zero option.
            var beam = beams[0];
            // GetComponent gives null when the beam has no occlusion component, and the Object
            // bool conversion below then prints "none".
            var occlusion = beam.GetComponent<DynamicOcclusionAbstractBase>();
            string color = (beam.colorMode == ColorMode.Flat) ? beam.color.ToString()
                : string.Join(" ", beam.colorGradient.colorKeys.Select(k => k.color + "@" + k.time).Concat(beam.colorGradient.alphaKeys.Select(k => "alpha " + k.alpha.ToString("F3") + "@" + k.time)));
            // Range is printed from fallOffEnd and trunc radius from coneRadiusStart.
            Console.WriteLine("{0} beams; first: position {1}, rotation {2}, scale {3}, intensity {4}, spot angle {5}, range {6}, trunc radius {7}, fresnel power {8}, attenuation {9}, depth blend {10}, color {11} {12}, noise {13} intensity {14} scale {15} velocity {16}, occlusion {17}, rotater speed {18}",
                beams.Count, beam.transform.position, beam.transform.rotation, beam.transform.localScale, beam.intensityGlobal, beam.spotAngle, beam.fallOffEnd, beam.coneRadiusStart, beam.fresnelPow,
                beam.attenuationEquation, beam.depthBlendDistance, beam.colorMode, color, beam.noiseMode, beam.noiseIntensity, beam.noiseScaleLocal, beam.noiseVelocityLocal,
                occlusion ? occlusion.GetType().Name + " waiting " + occlusion.waitXFrames + " frames" : "none", beam.GetComponent<Rotater>().EulerSpeed);

            Console.WriteLine("Beam count dropdown: {0}", DemoScene.Get<Dropdown>(scene.spawner, "m_UI_BeamCount").value);
            var camera = DemoScene.Get<Transform>(scene.spawner, "m_Camera");
            var noisePanel = DemoScene.Get<CanvasGroup>(scene.spawner, "m_NoiseSubCanvas");
            var occlusionPanel = DemoScene.Get<CanvasGroup>(scene.spawner, "m_DynamicOcclusionSubCanvas");
            Console.WriteLine("Camera at {0} rotation {1}; noise panel alpha {2} {3}; occlusion panel alpha {4} {5}", camera.position, camera.rotation,
                noisePanel.alpha, noisePanel.interactable ? "unlocked" : "locked", occlusionPanel.alpha, occlusionPanel.interactable ? "unlocked" : "locked");
            // A blank line separates the output of successive commands.
            Console.WriteLine();
        }
    }
}
