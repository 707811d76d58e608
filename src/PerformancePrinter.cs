/*
 * Shows a corner overlay with the rendering mode, the shader level, the beam count when a Spawner
 * exists, and an fps figure averaged over half-second windows. Update accumulates per-frame rates
 * and resets the window, while OnGUI reads the last finished average on each GUI pass.
 */
using UnityEngine;
using VLB;

namespace VLB_Demos
{
    public class PerformancePrinter : MonoSingletonFromData<PerformancePrinter>
    {
        float m_updateInterval = 0.5F;

        float m_timeAccum = 0;
        int m_framesCounter = 0;
        float m_timeleft;
        float m_fps;

        void Update()
        {
            m_timeleft -= Time.deltaTime;
            // Sums each frame's instantaneous rate scaled by time scale; frames of 0.02 s at scale
            // 1 add 50 each, so the window average is 50.
            m_timeAccum += Time.timeScale / Time.deltaTime;
            ++m_framesCounter;

            if (m_timeleft <= 0.0)
            {
                // m_timeleft starts at 0, so the first average is taken after a single frame.
                m_fps = m_timeAccum / m_framesCounter;
                m_timeleft = m_updateInterval;
                m_timeAccum = 0;
                m_framesCounter = 0;
            }
        }

        void OnGUI()
        {
            int w = Screen.width, h = Screen.height;
            // Spans the full width and 2 percent of the screen height, with text anchored to the
            // upper right.
            var labelRect = new Rect(0, 0, w, h * 2 / 100);

            var style = new GUIStyle();
            style.alignment = TextAnchor.UpperRight;
            style.fontSize = 30;
            style.normal.textColor = Color.black;

            string text = "";

            text += string.Format("Rendering Mode: {0}\n", Config.Instance.actualRenderingMode);
            text += string.Format("Shader Level: {0}\n", SystemInfo.graphicsShaderLevel);

            if (Spawner.Exists)
                text += string.Format("{0} beam(s)\n", Spawner.Instance.beamsCount);

            text += string.Format("{0:0} fps ({1:0.0} ms)\n", m_fps, 1000f / m_fps);

            GUI.Label(labelRect, text, style);
        }
    }
}
