// Stand-in for UnityEngine (Unity's engine API): UnityEvent and UnityAction, and the event-system types the game names.
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>
	/// Listeners can only be added in this stub; Unity's UnityEvent can also remove them and runs
	/// persistent calls set in the editor.
	/// </summary>
	public class UnityEvent {
		readonly List<UnityAction> _calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { _calls.Add(call); }
		public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
	}

	public class UnityEvent<T0> {
		readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { _calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
	}
}

namespace UnityEngine.EventSystems {
	public abstract class UIBehaviour : MonoBehaviour {
		protected virtual void Start() {}
	}

	public class EventSystem : UIBehaviour {
		public GameObject currentSelectedGameObject;
	}

	public class PointerEventData {
		public Vector2 delta;
	}

	public interface IDragHandler { void OnDrag(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}
