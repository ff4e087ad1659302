// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): data
// only, nothing is drawn; a button's onClick runs its listeners when invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (var l in listeners.ToArray())
            {
                l();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        private float fill = 1f;

        /// <summary>Kept within 0..1, as in Unity.</summary>
        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current;

        /// <summary>Stand-in only: the fingers that the host says are on the UI.</summary>
        public static readonly HashSet<int> FingersOverUi = new HashSet<int>();

        internal override void OnEngineEnable()
        {
            current = this;
        }

        /// <summary>
        /// Unity raycasts the pointer against UI objects. This stub does no hit test and only
        /// checks whether the id was put in FingersOverUi.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            return FingersOverUi.Contains(pointerId);
        }
    }
}
