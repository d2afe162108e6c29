/*
 * Zone subtype that switches every object in gameObjects on or off as the zone activates and
 * deactivates, and makes sure a child named Content exists before the base Awake runs.
 */
using UnityEngine;

namespace jalmebex.earth
{
    /// <summary>
    /// Trigger zone that shows and hides a set of game objects
    /// </summary>
    public class GameObjectZone : Zone
	{
		public GameObject[] gameObjects;

		private GameObject _content;

		protected override void Awake()
		{
			Transform content = transform.Find("Content");
			if (content != null)
			{
				_content = content.gameObject;
			}
			else
			{
				_content = new GameObject("Content");
				_content.transform.parent = transform;
			}

			// The base Awake runs last, so a zone that does not start active hides its objects
			// during this Awake.
			base.Awake();
		}

		/// <summary>
		/// Every entry must be non-null, because a null one throws and leaves the later entries
		/// unchanged.
		/// </summary>
		protected override void Activate()
		{
			for (int i = 0; i < gameObjects.Length; i++)
			{
				gameObjects[i].SetActive(true);
			}
		}

		protected override void DeActivate()
		{
			for (int i = 0; i < gameObjects.Length; i++)
			{
				gameObjects[i].SetActive(false);
			}
		}
    }
}
