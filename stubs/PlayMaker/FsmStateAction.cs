// Stand-in for the visual-scripting plug-in's action base classes: an action of a state, called by its FSM
// on entering the state, on each update until it finishes, and on leaving the state.
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class FsmStateAction
	{
		/// <summary>The machine that runs this action (set when the action is added to a state).</summary>
		public Fsm Fsm { get; internal set; }
		/// <summary>The game object of the FSM component.</summary>
		public GameObject Owner { get { return Fsm.Owner.gameObject; } }
		public bool Finished { get; internal set; }

		/// <summary>Ends the action: it gets no more updates, and the state is finished once all its actions are.</summary>
		public void Finish() { Finished = true; }

		/// <summary>Sets the fields to their defaults (the editor calls it when the action is added; the FSM does not).</summary>
		public virtual void Reset() { }
		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnExit() { }
	}

	/// <summary>An action working on one component of a game object, looked up again only when the object changes.</summary>
	public abstract class ComponentAction<T> : FsmStateAction where T : Component
	{
		GameObject _cachedGameObject;
		T _cachedComponent;

		/// <summary>The cached component, under the name the rigidbody actions use.</summary>
		protected T rigidbody { get { return _cachedComponent; } }

		/// <summary>Finds the component on the object; false if the object is missing or has none.</summary>
		protected bool UpdateCache(GameObject go)
		{
			if (go == null) return false;
			if (_cachedComponent == null || _cachedGameObject != go)
			{
				_cachedGameObject = go;
				_cachedComponent = go.GetComponent<T>();
			}
			return _cachedComponent != null;
		}
	}
}
