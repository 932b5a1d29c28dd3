// A stand-in for Unity's engine: time, input, screen, application, rendering and camera, as far as
// the scripts call them; the host sets the input.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Game time; deltaTime is 0.02 s scaled by timeScale.
    /// </summary>
    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1f;
        public static float time;
    }

    /// <summary>
    /// Buttons, axes and the mouse, as the host sets them.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        private static Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static HashSet<string> _held = new HashSet<string>();
        internal static HashSet<string> down = new HashSet<string>();

        public static float GetAxis(string axisName) => _axes.GetValueOrDefault(axisName);

        public static bool GetButton(string buttonName) => _held.Contains(buttonName);

        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);

        public static void SetAxis(string axisName, float value)
        {
            _axes[axisName] = value;
        }

        public static void SetButton(string buttonName, bool pressed)
        {
            if (!pressed)
            {
                _held.Remove(buttonName);
            }
            else if (_held.Add(buttonName))
            {
                down.Add(buttonName);
            }
        }
    }

    /// <summary>
    /// The screen, 1280 x 720 pixels.
    /// </summary>
    public static class Screen
    {
        public static bool fullScreen;
    }

    /// <summary>
    /// The mouse cursor.
    /// </summary>
    public static class Cursor
    {
        public static bool visible = true;
    }

    /// <summary>
    /// Where the game keeps its data, and what it runs on.
    /// </summary>
    public static class Application
    {
        public static string dataPath = System.Environment.CurrentDirectory;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    /// <summary>
    /// What the game runs on.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor,
        OSXPlayer,
        LinuxPlayer
    }

    /// <summary>
    /// Hides a public field from Unity's inspector.
    /// </summary>
    public class HideInInspector : System.Attribute
    {
    }

    /// <summary>
    /// A colour for a renderer.
    /// </summary>
    public class Material
    {
        public Color color;
    }

    /// <summary>
    /// Draws its object; here a blank placeholder that only holds its material.
    /// </summary>
    public class Renderer : Component
    {
        public Material material = new Material();
    }

    /// <summary>
    /// A renderer of a mesh.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// An effect that plays for main.duration seconds; nothing is drawn.
    /// </summary>
    public class ParticleSystem : Component
    {
        public MainModule main;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = true;
        }

        /// <summary>
        /// The effect's main settings.
        /// </summary>
        public struct MainModule
        {
            public float duration;
        }
    }

    /// <summary>
    /// A perspective camera of 60 degrees' vertical view on the 1280 x 720 screen.
    /// </summary>
    public class Camera : Component
    {
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var perPixel = System.MathF.Tan(System.MathF.PI / 6) / 360;
            return new Ray(transform.position, transform.rotation * new Vector3((pos.x - 640) * perPixel, (pos.y - 360) * perPixel, 1));
        }
    }

    /// <summary>
    /// The UI's root; with no worldCamera it overlays the screen.
    /// </summary>
    public class Canvas : Component
    {
        public Camera worldCamera;
    }

    /// <summary>
    /// Screen points to UI rectangle points.
    /// </summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(screenPoint.x - rect.position.x, screenPoint.y - rect.position.y);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// A text label.
    /// </summary>
    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Loads scenes by name at the end of the frame.
    /// </summary>
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.next = sceneName;
        }

        public static Scene GetActiveScene() => new Scene { name = Engine.scene };
    }

    /// <summary>
    /// A loaded scene.
    /// </summary>
    public struct Scene
    {
        public string name;
    }
}
