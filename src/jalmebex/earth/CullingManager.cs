/*
 * Shows or hides registered objects by their distance from the main camera, but only objects tied
 * to the current chapter. Add builds one CullLink per object, holding a squared cull distance and
 * either the object itself or its enabled child renderers. Update compares the squared camera
 * distance against each entry every frame and calls Show or Hide. The two thresholds differ, so an
 * object between them keeps its last state. CullLink tracks whether it is showing, so repeated
 * Show or Hide calls do nothing.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace jalmebex.earth
{
	public class CullingManager : MonoBehaviour
	{
		private static CullingManager _instance;
		private GameObject[] toCull;
		private CullLink[] cullList;
		private int _total;
		public bool zPosOnly;
		private Transform cam;

		public static CullingManager Instance { get { return _instance; } }

		void Awake()
		{
			// A second manager destroys its whole GameObject at once, leaving the first as
			// Instance.
			if (_instance != null)
			{
				DestroyImmediate(gameObject);
				return;
			}
			_instance = this;
			// Starts with room for 20; Add doubles it when full.
			cullList = new CullLink[20];
			cam = Camera.main.transform;
		}

		public void Add(GameObject gameObject, bool useSetActive, bool notMoving, float cullDistance, int chapterNum, int secondChapterNum)
		{
			CullLink temp = new CullLink();
			temp.gameObject = gameObject;
			// When a child named CullPoint exists, distances are measured from it; otherwise they
			// are measured from the object's own transform.
			if (gameObject.transform.Find("CullPoint"))
			{
				temp.myTransform = gameObject.transform.Find("CullPoint");
			}
			else
			{
				temp.myTransform = gameObject.transform;
			}
			temp.position = temp.myTransform.position;
			// zPos comes from the object itself, not from CullPoint, and Update reads it only in
			// zPosOnly mode.
			temp.zPos = gameObject.transform.position.z;
			temp.notMoving = notMoving;
			// Stored squared so Update can compare it with sqrMagnitude; a distance of 30 becomes
			// 900.
			temp.cullDistance = cullDistance * cullDistance;
			temp.useSetActive = useSetActive;
			temp.chapterNum = chapterNum;
			temp.secondChapter = secondChapterNum;
			if (!useSetActive)
			{
				// Only renderers enabled at registration are collected, so Show never turns on any
				// that were disabled then.
				temp.renderers = CollectRenderers(gameObject);
			}
			if (_total == cullList.Length)
				System.Array.Resize(ref cullList, _total * 2);
			cullList[_total] = temp;
			_total++;
		}
		private void GetChapterNumber(CullLink toCull)
		{

		}

		Renderer[] CollectRenderers(GameObject gameObject)
		{
			List<Renderer> renderers = new List<Renderer>();
			Renderer[] cullThis = gameObject.GetComponentsInChildren<Renderer>();

			for (int i = 0; i < cullThis.Length; i++)
			{
				if (cullThis[i].enabled)
					renderers.Add(cullThis[i]);
			}

			return renderers.ToArray();
		}
		void Update()
		{
			var chapterNumber = ChapterManager.Instance.ChapterNumber;
			for (int i = 0; i < _total; i++)
			{
				CullLink cl = cullList[i];
				// Entries for other chapters are left as they are, neither shown nor hidden.
				if (chapterNumber != cl.chapterNum && chapterNumber != cl.secondChapter)
					continue;
				float distance;
				// zPosOnly overrides the per-entry modes; otherwise unmoving entries use the
				// position cached at Add and others read their transform live.
				if (zPosOnly)
				{
					distance = cam.position.z - cl.zPos;
					distance *= distance;
				}
				else if (cl.notMoving)
					distance = (cam.position - cl.position).sqrMagnitude;
				else
					distance = (cam.position - cl.myTransform.position).sqrMagnitude;
				if (distance < cl.cullDistance)
				{
					cl.Show();
				}
				// The +10 is in squared units: with cullDistance 900, hiding starts beyond about
				// 30.17, and between 30 and that nothing changes.
				if (distance > cl.cullDistance + 10)
				{
					cl.Hide();
				}
				
			}
		}
	}

	public class CullLink
	{
		public int chapterNum;
		public int secondChapter;
		public bool useSetActive;
		public GameObject gameObject;
		public Renderer[] renderers;
		public Transform myTransform;
		public Vector3 position;
		public float zPos;
		public bool notMoving;
		public float cullDistance;
		/// <summary>
		/// Starts true, so the first Hide acts and a first Show does nothing.
		/// </summary>
		private bool _showing = true;

		public void Hide()
		{
			if (_showing)
			{
				if (useSetActive)
				{
					gameObject.SetActive(false);
				}
				else
				{
					for (int i = 0; i < renderers.Length; i++)
					{
						renderers[i].enabled = false;
					}
				}
				_showing = false;
			}
		}

		public void Show()
		{
			if (!_showing)
			{
				if (useSetActive)
				{
					gameObject.SetActive(true);
				}
				else
				{
					for (int i = 0; i < renderers.Length; i++)
					{
						renderers[i].enabled = true;
					}
				}
				_showing = true;
			}
		}
	}

	
}
