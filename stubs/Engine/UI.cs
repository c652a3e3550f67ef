// Stand-in for the Unity engine's UI, events and pointer input: texts, buttons, toggles, sliders, images, layout values (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events {
	public delegate void UnityAction<T0> (T0 arg0);

	public class UnityEvent<T0> {
		readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener (UnityAction<T0> call) { calls.Add(call); }
		public void Invoke (T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
	}
}

namespace UnityEngine.UI {

	public class Graphic : Behaviour {
		public Color color = Color.white;
	}
	public class Text : Graphic {
		public string text = "";
	}
	public class Image : Graphic {
		public Sprite sprite;
	}

	public class Selectable : Behaviour {
		public bool interactable = true;
	}
	public class Button : Selectable { }
	public class Toggle : Selectable {
		public class ToggleEvent : UnityEvent<bool> { }
		bool on;
		public ToggleEvent onValueChanged = new ToggleEvent();
		/// Raises onValueChanged when it changes.
		public bool isOn {
			get { return on; }
			set { if (on == value) return; on = value; onValueChanged.Invoke(value); }
		}
		internal override void Cloned () { base.Cloned(); onValueChanged = new ToggleEvent(); }
	}
	public class Slider : Selectable {
		float max = 1f, val;
		public float maxValue { get { return max; } set { max = value; this.value = val; } }
		/// Clamped to 0..maxValue.
		public float value {
			get { return val; }
			// Setting the value raises no change event here, unlike Unity's Slider, which invokes
			// onValueChanged when the clamped value changes.
			set { val = Mathf.Clamp(value, 0f, max); }
		}
	}
	public class InputField : Selectable {
		public string text = "";
	}
	public class LayoutElement : Behaviour {
		public float preferredHeight = -1f, preferredWidth = -1f;
	}
}

namespace UnityEngine.EventSystems {

	public class EventSystem : Behaviour { }
	public class PointerEventData {
		public Vector2 position;
		public PointerEventData (EventSystem eventSystem) { }
	}
	public interface IBeginDragHandler { void OnBeginDrag (PointerEventData eventData); }
	public interface IDragHandler { void OnDrag (PointerEventData eventData); }
	public interface IEndDragHandler { void OnEndDrag (PointerEventData eventData); }
}

namespace UnityEngine.SocialPlatforms {
	public enum UserScope { Global, FriendsOnly }
}
