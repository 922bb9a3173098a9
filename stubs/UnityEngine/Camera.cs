// Stand-in for the game engine's camera: projection between screen and world, a target texture
// that Render fills with the background colour, and the command buffers bound to it.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        /// <summary>Half the view's height in world units.</summary>
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;

        private readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        /// <summary>The first enabled camera, on an active object tagged "MainCamera", in the loaded scenes.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.AllLive())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                return null;
            }
        }

        /// <summary>The size in pixels of what it renders to: its target texture, else the screen.</summary>
        internal int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        internal int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect => (float)PixelWidth / PixelHeight;

        /// <summary>
        /// Orthographic: the view is centred on the camera's position, 2 * orthographicSize high;
        /// screen z is the distance in front of the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            Quaternion rotation = transform.rotation;
            return transform.position
                + rotation * new Vector3(1, 0, 0) * ((position.x / PixelWidth - 0.5f) * 2 * halfWidth)
                + rotation * new Vector3(0, 1, 0) * ((position.y / PixelHeight - 0.5f) * 2 * halfHeight)
                + rotation * new Vector3(0, 0, 1) * position.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            Quaternion rotation = transform.rotation;
            Vector3 d = position - transform.position;
            return new Vector3(
                (Dot(d, rotation * new Vector3(1, 0, 0)) / (2 * halfWidth) + 0.5f) * PixelWidth,
                (Dot(d, rotation * new Vector3(0, 1, 0)) / (2 * halfHeight) + 0.5f) * PixelHeight,
                Dot(d, rotation * new Vector3(0, 0, 1)));
        }

        private static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        /// <summary>Nothing is drawn: the target texture (if any) is filled with the background colour.</summary>
        public void Render()
        {
            if (targetTexture != null) targetTexture.Fill(backgroundColor);
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!commandBuffers.TryGetValue(evt, out List<CommandBuffer> list)) commandBuffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        /// <summary>Removes every binding of that buffer at that event.</summary>
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (commandBuffers.TryGetValue(evt, out List<CommandBuffer> list)) list.RemoveAll(b => b == buffer);
        }

        /// <summary>The buffers bound at that event, in the order they were added.</summary>
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) =>
            commandBuffers.TryGetValue(evt, out List<CommandBuffer> list) ? list.ToArray() : new CommandBuffer[0];
    }
}
