// Stand-in for Unity's scene components: a top-down orthographic Camera (world x to the right, world
// z up the screen), Physics raycasts against colliders taken as horizontal planes, renderers and
// assets that only carry names (Sprite, Font, AudioClip), an AudioSource that prints what it plays,
// and the Canvas and CanvasGroup the UI hangs from.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main
        {
            // Returns the first Camera found under any active root, without the checks of the
            // MainCamera tag and of enabled that Unity's Camera.main makes.
            get { return Object.FindObjectOfType<Camera>(); }
        }

        float halfWidth
        {
            get { return orthographicSize * Screen.width / Screen.height; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3((position.x - eye.x) / (2 * halfWidth) + 0.5f, (position.z - eye.z) / (2 * orthographicSize) + 0.5f, eye.y - position.y);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 eye = transform.position;
            Vector3 origin = new Vector3(eye.x + (pos.x / Screen.width - 0.5f) * 2 * halfWidth, eye.y, eye.z + (pos.y / Screen.height - 0.5f) * 2 * orthographicSize);
            return new Ray(origin);
        }
    }

    // A ray straight down from the camera's plane.
    public struct Ray
    {
        public Vector3 origin;

        public Ray(Vector3 origin)
        {
            this.origin = origin;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Transform transform;
    }

    public class Collider : Component
    {
    }

    public static class Physics
    {
        // The nearest active collider below the ray's origin, within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            foreach (GameObject root in Engine.roots.ToArray())
            {
                foreach (Collider c in root.GetComponentsInChildren<Collider>(false))
                {
                    // Every collider counts as an endless horizontal plane at its y and the ray
                    // only goes straight down, unlike Unity's shaped colliders and rays in any
                    // direction.
                    float distance = ray.origin.y - c.transform.position.y;
                    if (distance >= 0 && distance <= maxDistance && distance < best)
                    {
                        best = distance;
                        hitInfo.point = new Vector3(ray.origin.x, c.transform.position.y, ray.origin.z);
                        hitInfo.transform = c.transform;
                    }
                }
            }
            return best < float.MaxValue;
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Font : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            T resource = new T();
            resource.name = path;
            return resource;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class AudioClip : Object
    {
        public float length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool playOnAwake = true;

        public void Play()
        {
            // Prints instead of playing sound; loop and playOnAwake have no effect here.
            Console.WriteLine("Audio " + gameObject.name + " plays " + (clip == null ? "nothing" : clip.name) + " at volume " + volume.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Stop()
        {
            Console.WriteLine("Audio " + gameObject.name + " stops");
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
}
