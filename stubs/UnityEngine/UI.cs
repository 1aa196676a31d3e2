// Stand-in for Unity's UI, events, event system and scene manager: Image, Text, Button with its
// listeners, a GraphicRaycaster that hits the Images whose rect holds the point, topmost first,
// and SceneManager.LoadScene, which takes effect at the end of the frame.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        internal List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.pendingScene = sceneBuildIndex;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }

    public class PointerEventData
    {
        public Vector2 position;

        public PointerEventData(EventSystem eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Text : Behaviour
    {
        public string text = "";
        public Font font;

        string[] lines
        {
            get { return (text ?? "").Split('\n'); }
        }

        // About 10 units a character and 24 a line.
        public float preferredWidth
        {
            // The font is ignored here, while Unity measures the text with its font, size and
            // style, so these sizes are only rough.
            get
            {
                int longest = 0;
                foreach (string line in lines)
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * 10;
            }
        }

        public float preferredHeight
        {
            get { return lines.Length * 24; }
        }
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }

        // A copied button keeps listeners of its own.
        internal override void OnCloned()
        {
            ButtonClickedEvent copy = new ButtonClickedEvent();
            copy.listeners.AddRange(onClick.listeners);
            onClick = copy;
        }
    }

    public class GraphicRaycaster : Behaviour
    {
        /// <summary>
        /// Only Images are tested here, by their rect and in reverse child order; Unity's raycaster
        /// can hit any Graphic with raycastTarget set, Text included, and orders the hits by depth.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Image[] images = GetComponentsInChildren<Image>(false);
            for (int i = images.Length - 1; i >= 0; i--)
            {
                Image image = images[i];
                if (image.enabled && image.raycastTarget && ((RectTransform)image.transform).Contains(eventData.position))
                {
                    resultAppendList.Add(new RaycastResult { gameObject = image.gameObject });
                }
            }
        }
    }
}
