// Stand-in for UnityEngine.Events (UnityEvent, UnityAction) and UnityEngine.UI's Button and Text (Unity UI).
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public class UnityEvent
    {
        /// <summary>
        /// Nothing sets this, so Invoke calls no one; Unity's version runs the listeners added by
        /// AddListener.
        /// </summary>
        UnityAction calls;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public bool IsInteractable() => interactable;
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
