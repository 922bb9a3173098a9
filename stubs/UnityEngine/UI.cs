// Stand-in for the game engine's UI: events, buttons, images, input fields, pointer events and the
// text label component. Nothing is drawn; the host clicks buttons and moves the pointer.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>Calls the listeners there were when it started, in the order they were added.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>Listeners added from code are not copied with the object, as in the engine.</summary>
        protected internal override void AfterClone()
        {
            base.AfterClone();
            onClick = new ButtonClickedEvent();
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class InputField : MonoBehaviour
    {
        private string value = "";

        public string text
        {
            get => value;
            set => this.value = value ?? "";
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    /// <summary>The one event system; the host says which UI object the pointer is over.</summary>
    public class EventSystem
    {
        public static EventSystem current { get; } = new EventSystem();

        private EventSystem() { }

        public bool IsPointerOverGameObject()
        {
            GameObject over = EngineHost.PointerOver;
            return over != null && over.activeInHierarchy;
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public abstract class TMP_Text : MonoBehaviour
    {
        private string value = "";

        public string text
        {
            get => value;
            set => this.value = value ?? "";
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
