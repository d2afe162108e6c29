/*
 * Switches a scene between six chapters stored in chapterSettings. It shows the current chapter,
 * hides the rest, and pushes that chapter's fog ramp, falloff, far clip plane and scan range to
 * the main camera. Awake keeps a single static instance, and Start applies StartChapter. In
 * chapters 0–1 and 4–5, Update compares the camera height with the water each frame, and the Gone*
 * handlers flip the above- and below-water variants, usually through SetChapter. SetChapter also
 * records the highest chapter reached in GameSave. Visibility is changed either with SetActive or,
 * when useRenderers is set, by toggling renderer arrays that SetInitialRenderers gathers once.
 */
using UnityEngine;
using System.Collections.Generic;

namespace jalmebex.earth
{
	public class ChapterManager : MonoBehaviour
	{
		/// <summary>
		/// Chooses renderer toggling over SetActive for every show/hide in this class; the renderer
		/// arrays are only filled on that path.
		/// </summary>
		private bool useRenderers = false;
		/// <summary>
		/// Only together with useRenderers does SetChapter switch per-chapter renderer lists;
		/// otherwise whole chapter objects are activated and deactivated.
		/// </summary>
		private bool evenChapters = false;
		private Renderer[] _underWaterRenderers;
		private Renderer[] _aboveWaterRenderers;
		private Renderer[] _underWaterRenderers4;
		private Renderer[] _aboveWaterRenderers4;
		private Renderer[] _chapter4Renderers;
		private Renderer[] _chapter5Renderers;
		/// <summary>
		/// One array per chapter, indexed 0–5.
		/// </summary>
		private Renderer[][] _chapterRenderers;

		/// <summary>
		/// Index into chapterSettings that Start applies.
		/// </summary>
		public int StartChapter = 0;
		public bool isTemp = false; // used for edit preview
		private static ChapterManager _instance;
		public static ChapterManager Instance
		{
			get { return _instance; }
		}
		public Transform seaLevel;
		/// <summary>
		/// Height used for belowWater, the sea LOD swap and the sea transparency in chapters 0–1.
		/// </summary>
		public Transform aboveBelowSwitch;
		/// <summary>
		/// Height at which chapters 0 and 1 switch.
		/// </summary>
		public Transform aboveBelowSwitchVO;
		/// <summary>
		/// Indexed by chapter number; indices up to 5 are used directly, so six entries are
		/// required.
		/// </summary>
		public ChapterSettings[] chapterSettings;
		[HideInInspector]
		public bool below = false;
		[HideInInspector]
		public bool belowWater = false;
		public GameObject[] underWaterOnly;
		public GameObject[] aboveWaterOnly;
		public GameObject HDSea;
		public GameObject LODSea;
		public GameObject Bubbles;
		private ParticleSystem _bubbleParticles;

		public GameObject[] underWaterOnlyChapter4;
		public GameObject[] aboveWaterOnlyChapter4;
		public GameObject HDSeaChapter4;
		public GameObject LODSeaChapter4;

		/// <summary>
		/// True while the LOD sea is shown. Chapter 1 and chapter 4 updates share it, so each swap
		/// happens only on the crossing frame.
		/// </summary>
		private bool seaLOD = false;

		public InstanceBall _krillBall;

		/// <summary>
		/// Only ever raised, in SetChapter.
		/// </summary>
		public int MaxChapterUnlock = 0;

		private int _chapterNumber = 0;

		void Awake()
		{
            // When a second manager wakes, a temporary one destroys itself; otherwise the old
            // instance is destroyed and this one takes over.
            if (_instance != null)
			{
				if (isTemp)
				{
					DestroyImmediate(this.gameObject);
				}
				else
				{
					DestroyImmediate(Instance.gameObject);
					_instance = this;
					// The Gone* handlers need these particles, so every manager that keeps running
					// caches them.
					_bubbleParticles = Bubbles.GetComponent<ParticleSystem>();
				}
			}
			else
			{
				_instance = this;

				_bubbleParticles = Bubbles.GetComponent<ParticleSystem>();
			}
		}

		void Start()
		{
			// Must be set before SetInitialStates, which reads _chapterNumber.
			_chapterNumber = StartChapter;
			SetInitialStates();
			// turn off the objects and renderers in a way that doesn't mess up the editor
			if (useRenderers)
			{
				// The gathered renderers are switched off first. The chapter objects and every
				// listed only-object are then activated, so visibility afterwards depends on
				// renderers alone.
				SetInitialRenderers();
				for (int i = 0; i < chapterSettings.Length; i++)
				{
					chapterSettings[i].chapter.SetActive(true);
				}
				for (int j = 0; j < underWaterOnly.Length; j++)
				{
					if (underWaterOnly[j] != null)
					{
						underWaterOnly[j].SetActive(true);
					}

				}
				for (int j = 0; j < aboveWaterOnly.Length; j++)
				{
					if (aboveWaterOnly[j] != null)
					{
						aboveWaterOnly[j].SetActive(true);
					}

				}
				for (int j = 0; j < aboveWaterOnlyChapter4.Length; j++)
				{
					if (aboveWaterOnlyChapter4[j] != null)
					{
						aboveWaterOnlyChapter4[j].SetActive(true);
					}

				}
				for (int j = 0; j < underWaterOnlyChapter4.Length; j++)
				{
					if (underWaterOnlyChapter4[j] != null)
					{
						underWaterOnlyChapter4[j].SetActive(true);
					}

				}
			}
			else
			{
				SetInitialActives();
			}

			if (!isTemp)
			{
				// _chapterNumber already equals StartChapter, so SetChapter skips its workToDo
				// steps but still sets visibility and camera values.
				SetChapter(StartChapter);
			}


			if (_chapterNumber == 1 && Application.isPlaying)
			{
				GameEventManager.Instance.BroadcastEvent("OnStartUnderWater");
			}


			// On other devices, both switch transforms move to the VO switch's x and z at y =
			// -0.15, so chapter and water crossings happen at one height.
			if (!App.IsHighSpecDevice())
			{
				Vector3 pos = aboveBelowSwitchVO.position;
				pos.y = -0.15f;
				aboveBelowSwitchVO.position = pos;
				aboveBelowSwitch.position = pos;
			}
		}

		/// <summary>
		/// Collects the enabled renderers of each only-list and each chapter in a fixed order and
		/// disables them, except chapter 1's. Each listed only-object is parked under a temporary
		/// dummy before the following chapters are gathered, so those chapters do not collect
		/// renderers nested from the list. Original parents are restored at the end and the dummy
		/// destroyed.
		/// </summary>
		void SetInitialRenderers()
		{
			List<ParentLink> plinks = new List<ParentLink>();
			List<Renderer> rlist = new List<Renderer>();
			// Six slots, one per chapter 0–5.
			_chapterRenderers = new Renderer[6][];

			Transform dummy = new GameObject().transform;
			// use the parent setting so we don't lose other important settings 
			// gather those renderers and disable
			for (int i = 0; i < underWaterOnly.Length; i++)
			{
				if (underWaterOnly[i] != null)
				{
					GetRenderers(underWaterOnly[i], ref rlist);

					ParentLink pl = new ParentLink();
					pl.parent = underWaterOnly[i].transform.parent;
					pl.me = underWaterOnly[i].transform;
					plinks.Add(pl);

					underWaterOnly[i].transform.parent = dummy;
				}
			}
			_underWaterRenderers = rlist.ToArray();
			rlist.Clear();

			// Chapter 1's renderers are recorded but left visible.
			GetRenderers(chapterSettings[1].chapter, ref rlist, true);
			_chapterRenderers[1] = rlist.ToArray();
			rlist.Clear();

			for (int i = 0; i < aboveWaterOnly.Length; i++)
			{
				if (aboveWaterOnly[i] != null)
				{
					GetRenderers(aboveWaterOnly[i], ref rlist);

					ParentLink pl = new ParentLink();
					pl.parent = aboveWaterOnly[i].transform.parent;
					pl.me = aboveWaterOnly[i].transform;
					plinks.Add(pl);

					aboveWaterOnly[i].transform.parent = dummy;
				}
			}
			_aboveWaterRenderers = rlist.ToArray();
			rlist.Clear();

			GetRenderers(chapterSettings[0].chapter, ref rlist);
			_chapterRenderers[0] = rlist.ToArray();
			rlist.Clear();

			for (int i = 0; i < underWaterOnlyChapter4.Length; i++)
			{
				if (underWaterOnlyChapter4[i] != null)
				{
					GetRenderers(underWaterOnlyChapter4[i], ref rlist);

					ParentLink pl = new ParentLink();
					pl.parent = underWaterOnlyChapter4[i].transform.parent;
					pl.me = underWaterOnlyChapter4[i].transform;
					plinks.Add(pl);

					underWaterOnlyChapter4[i].transform.parent = dummy;
				}
			}
			_underWaterRenderers4 = rlist.ToArray();
			rlist.Clear();

			GetRenderers(chapterSettings[4].chapter, ref rlist);
			_chapterRenderers[4] = rlist.ToArray();
			rlist.Clear();

			GetRenderers(chapterSettings[2].chapter, ref rlist);
			_chapterRenderers[2] = rlist.ToArray();
			rlist.Clear();
			GetRenderers(chapterSettings[3].chapter, ref rlist);
			_chapterRenderers[3] = rlist.ToArray();
			rlist.Clear();

			for (int i = 0; i < aboveWaterOnlyChapter4.Length; i++)
			{
				if (aboveWaterOnlyChapter4[i] != null)
				{
					GetRenderers(aboveWaterOnlyChapter4[i], ref rlist);

					ParentLink pl = new ParentLink();
					pl.parent = aboveWaterOnlyChapter4[i].transform.parent;
					pl.me = aboveWaterOnlyChapter4[i].transform;
					plinks.Add(pl);

					aboveWaterOnlyChapter4[i].transform.parent = dummy;
				}
			}
			_aboveWaterRenderers4 = rlist.ToArray();
			rlist.Clear();

			GetRenderers(chapterSettings[5].chapter, ref rlist);
			_chapterRenderers[5] = rlist.ToArray();


			for (int i = 0; i < plinks.Count; i++)
			{
				plinks[i].me.parent = plinks[i].parent;
			}
			DestroyImmediate(dummy.gameObject);
		}

		/// <summary>
		/// Appends each renderer under go that is enabled and whose own object is active, then sets
		/// its enabled flag to show. Renderers that are already disabled are skipped, so later
		/// toggles never turn them on.
		/// </summary>
		void GetRenderers(GameObject go, ref List<Renderer> _list, bool show = false)
		{
			Renderer[] childrenRenderers = go.GetComponentsInChildren<Renderer>();
			for (int j = 0; j < childrenRenderers.Length; j++)
			{
				if (childrenRenderers[j].enabled && childrenRenderers[j].gameObject.activeSelf)
				{
					_list.Add(childrenRenderers[j]);
					childrenRenderers[j].enabled = show;
				}
			}
		}

		/// <summary>
		/// Starts with the above-water variant for chapters 0–1 but the under-water variant for
		/// chapter 4. SetChapter then corrects the variant for the chapter being entered.
		/// </summary>
		void SetInitialActives()
		{
			for (int j = 0; j < underWaterOnly.Length; j++)
			{
				if (underWaterOnly[j] != null)
				{
					underWaterOnly[j].SetActive(false);
				}

			}
			for (int j = 0; j < aboveWaterOnly.Length; j++)
			{
				if (aboveWaterOnly[j] != null)
				{
					aboveWaterOnly[j].SetActive(true);
				}

			}
			for (int j = 0; j < underWaterOnlyChapter4.Length; j++)
			{
				if (underWaterOnlyChapter4[j] != null)
				{
					underWaterOnlyChapter4[j].SetActive(true);
				}

			}
			for (int j = 0; j < aboveWaterOnlyChapter4.Length; j++)
			{
				if (aboveWaterOnlyChapter4[j] != null)
				{
					aboveWaterOnlyChapter4[j].SetActive(false);
				}


			}
		}


		void Update()
		{
			// Only in play mode and not for a temporary manager; chapters 2 and 3 get no per-frame
			// water checks.
			if (Application.isPlaying && !isTemp)
			{
				if (_chapterNumber < 2)
				{
					Chapter1CustomUpdate();
				}

				if (_chapterNumber >= 4)
				{
					Chapter4CustomUpdate();
				}
			}

		}

		/// <summary>
		/// Chapter 2 shrinks the player in play mode. Chapter 3 skips the krill ball's startup and
		/// sets its parent's local position to (0, -10, 0). Every other chapter parks it at chapter
		/// 2's KrillBallLocation.
		/// </summary>
		void SetInitialStates()
		{
			if (_chapterNumber == 2 && Application.isPlaying)
			{
				ScaleToKrill();
			}
			if (_chapterNumber == 3)
			{
				_krillBall.SkipStartup();
				_krillBall.transform.parent.localPosition = new Vector3(0.0f, -10.0f, 0.0f);

				_krillBall.SnapToUpdatedRootPosition();
			}
			else
			{
				_krillBall.transform.parent.position = chapterSettings[2].chapter.transform.Find("KrillBallLocation").position;
			}
		}

		void ScaleToKrill()
		{
			// The player and the ScaleToKrill object get the same 0.002 scale, and the player is
			// then placed at the PlayerRig marker inside it.
			PlayerRig.Instance.transform.localScale = new Vector3(0.002f, 0.002f, 0.002f);

			chapterSettings[2].chapter.transform.Find("ScaleToKrill").localScale = new Vector3(0.002f, 0.002f, 0.002f);
			PlayerRig.Instance.transform.position = chapterSettings[2].chapter.transform.Find("ScaleToKrill/PlayerRig").position;


		}

		void Chapter1CustomUpdate()
		{
			// Ranges from 0 when looking level or up to 1 when looking straight down.
			var pitchAmount = Mathf.Clamp01(Vector3.Dot(PlayerRig.Instance.CameraTransform.forward, Vector3.down));
			Vector3 waterLevel = Vector3.zero;
			if (seaLevel != null)
			{
				waterLevel = seaLevel.position;
			}

			// when changing between chapter one and two
			if (PlayerRig.Instance.CameraTransform.position.y < aboveBelowSwitchVO.position.y)
			{
				// Chapters 0 and 1 switch on the VO height without pitch adjustment. The below
				// flag makes GoneBelow and GoneAbove fire only on the crossing frame.
				if (!below)
				{
					GoneBelow();
				}
			}
			else
			{
				if (below)
				{
					GoneAbove();
				}
			}

			// when changing between chapter zero and one
			float adjustY = (aboveBelowSwitch.position.y - PlayerRig.Instance.CameraTransform.position.y) / aboveBelowSwitch.position.y;
			// Depth under the switch as a fraction of the switch height, clamped to 0–1, halved
			// and then scaled by pitch. For a switch at -0.15 and a camera at 0, (-0.15 - 0) /
			// -0.15 = 1, giving 0.5. Looking straight down, 0 - 0.5 = -0.5 < -0.15, so the camera
			// counts as under water while still above the switch.
			adjustY = Mathf.Clamp01(adjustY);
			adjustY *= 0.5f;
			if ((PlayerRig.Instance.CameraTransform.position.y - (adjustY * pitchAmount)) < aboveBelowSwitch.position.y)
			{
				if (!belowWater)
				{
					GoneBelowWater();
				}
			}
			else
			{
				if (belowWater)
				{
					GoneAboveWater();
				}
			}

			// For a switch at -0.15 and pitch 0, the LOD sea appears below y = -2.15; looking
			// straight down, it appears below y = -2.0.
			if (PlayerRig.Instance.CameraTransform.position.y + (aboveBelowSwitch.position.y * pitchAmount) < aboveBelowSwitch.position.y - 2.0f)
			{
				if (!seaLOD)
				{
					if (useRenderers)
					{
						LODSea.GetComponent<Renderer>().enabled = true;
						HDSea.GetComponent<Renderer>().enabled = false;
					}
					else
					{
						LODSea.SetActive(true);
						HDSea.SetActive(false);
					}

					seaLOD = true;
				}
			}
			else
			{
				if (seaLOD)
				{
					if (useRenderers)
					{
						LODSea.GetComponent<Renderer>().enabled = false;
						HDSea.GetComponent<Renderer>().enabled = true;
					}
					else
					{
						LODSea.SetActive(false);
						HDSea.SetActive(true);
					}

					seaLOD = false;
				}
			}

			//if we're high end we're going to use a different methods
			if (below || !App.IsHighSpecDevice())
			{
				// Used when the camera is under the VO switch or the device is not high spec;
				// otherwise the high-end falloff path is used.
				SetSeaTransparency();
			}
			else
			{
				SetSeaTransparencyHighEnd();
			}
		}

		/// <summary>
		/// Alpha rises linearly from 0.7 at seaLevel to 1 at ChangeDepth, where ChangeDepth =
		/// switch height × (1 - pitch). For example, with sea 0, change -0.15 and camera -0.075: y1
		/// = 0.3 / -0.15 = -2, and alpha = 1 - (-0.075) × (-2) = 0.85. Above seaLevel, alpha stays
		/// at 0.7.
		/// </summary>
		void SetSeaTransparency()
		{
			// we use the parameters of the Chapter 1 switch over to determine the transparency amount
			var pitchAmount = Mathf.Clamp01(Vector3.Dot(PlayerRig.Instance.CameraTransform.forward, Vector3.down));

			float AboveAlphe = 0.7f;
			float SeaDepth = seaLevel.position.y;
			float ChangeDepth = aboveBelowSwitch.position.y - (aboveBelowSwitch.position.y * pitchAmount);

			float playerHeight = PlayerRig.Instance.CameraTransform.position.y;
			//calcualte alpha to over time
			float newAlpha = AboveAlphe;
			if (playerHeight < SeaDepth && playerHeight > ChangeDepth)
			{
				float y1 = (1.0f - AboveAlphe) / (ChangeDepth - SeaDepth);
				newAlpha = (1.0f - (ChangeDepth - PlayerRig.Instance.CameraTransform.position.y) * y1);
				if (newAlpha > 1.0f)
				{
					newAlpha = 1.0f;
				}
				if (newAlpha < AboveAlphe)
				{
					newAlpha = AboveAlphe;
				}
			}

			// set falloff 
			if (playerHeight <= ChangeDepth)
			{
				// At or under ChangeDepth, the falloff x is recomputed; above it, CalculateDepth
				// keeps the last falloff it was given.
				newAlpha = 1.0f; // max max visibility
				float maxFallOffDistance = 50.0f;

				float minFallOffDistance = chapterSettings[1].FallOff.x;
				float maxDepth = 0.5f;
				float newY = Mathf.Clamp01((ChangeDepth - playerHeight) / maxDepth);
				// The 0.2 power makes the value rise quickly with depth, for example 0.5^0.2 ≈
				// 0.87. Remap then carries it from 50 toward chapter 1's falloff x.
				newY = Mathf.Pow(newY, 0.2f);
				newY = MathUtil.Remap(newY, 0.0f, 1.0f, maxFallOffDistance, minFallOffDistance);
				Vector3 newFallOff = chapterSettings[1].FallOff;
				newFallOff.x = newY;
				Camera.main.GetComponent<CalculateDepth>().Falloff = newFallOff;
			}

			Shader.SetGlobalFloat("_SeaTransparency", newAlpha);
		}

		void SetSeaTransparencyHighEnd()
		{
			// for high end devices (preferably iPad Pro) we're going to use a different set up as rawimage can draw over 3d meshes
			// we're going to change the fallof to make fake godrays

			float chapter1FallOffDist = chapterSettings[0].FallOff.x;
			float chapter2FallOffDist = chapterSettings[1].FallOff.x;

			var pitchAmount = Mathf.Clamp01(Vector3.Dot(PlayerRig.Instance.CameraTransform.forward, Vector3.down));
			float playerHeight = PlayerRig.Instance.CameraTransform.position.y;
			float waterHeight = aboveBelowSwitch.position.y;
			float returnLightFadeTransparency = 2.0f; // distance at which the godrays will fade between
			float percentAbove = Mathf.Clamp01((waterHeight - playerHeight) / returnLightFadeTransparency);
			// percentBelow reaches 1 at 2 units above waterHeight, moving transparency from 1 to
			// 0.2. For example, at 1 unit above, 1 - 0.8 × 0.5 = 0.6. percentAbove reaches 1 at 2
			// units under the water.
			float percentBelow = Mathf.Clamp01((playerHeight - waterHeight) / returnLightFadeTransparency);
			float newSeaTransparency = 1.0f - (0.8f * percentBelow);
			Shader.SetGlobalFloat("_SeaTransparency", newSeaTransparency);

			// percentage is based on fall off
			float newFalloff = percentAbove;
			// re-position to chapter 1 and 2
			newFalloff = MathUtil.Remap(newFalloff, 0.0f, 1.0f, chapter1FallOffDist, chapter2FallOffDist);
			Vector3 newFallOff = chapterSettings[1].FallOff;
			float adjustY = (aboveBelowSwitch.position.y - PlayerRig.Instance.CameraTransform.position.y) / aboveBelowSwitch.position.y;
			adjustY = Mathf.Clamp01(adjustY);
			adjustY *= 0.5f;
			if ((playerHeight - (adjustY * pitchAmount)) < waterHeight)
			{
				newFallOff.x = newFalloff;
			}
			else
			{
				newFallOff.x = chapter2FallOffDist;
			}

			// set the fall off
			newFallOff.x = newFalloff;
			// The x component comes from Remap of percentAbove between chapter 0's and chapter 1's
			// falloff x, and the other components from chapter 1. ChapterChanged follows, as it
			// does in SetChapter.
			Camera.main.GetComponent<CalculateDepth>().Falloff = newFallOff;
			Camera.main.GetComponent<CalculateDepth>().ChapterChanged();
		}







		/// <summary>
		/// Uses the WaterSurfaceManager height at seaLevel's position (the origin when seaLevel is
		/// null) instead of a fixed switch. Going under selects chapter 4, surfacing selects
		/// chapter 5, and the LOD sea appears more than 2 units under the surface.
		/// </summary>
		void Chapter4CustomUpdate()
		{
			Vector3 waterLevel = Vector3.zero;
			if (seaLevel != null)
			{
				waterLevel = seaLevel.position;
			}
			if (PlayerRig.Instance.CameraTransform.position.y < WaterSurfaceManager.Instance.WaterHeight(waterLevel))
			{
				if (!below)
				{
					GoneBelowChapter4();
				}
			}
			else
			{
				if (below)
				{
					GoneAboveChapter4();
				}
			}

			if (PlayerRig.Instance.CameraTransform.position.y < (WaterSurfaceManager.Instance.WaterHeight(waterLevel) - 2.0f))
			{
				if (!seaLOD)
				{
					if (useRenderers)
					{
						HDSeaChapter4.GetComponent<Renderer>().enabled = false;
						LODSeaChapter4.GetComponent<Renderer>().enabled = true;
					}
					else
					{
						LODSeaChapter4.SetActive(true);
						HDSeaChapter4.SetActive(false);
					}

					seaLOD = true;
				}
			}
			else
			{
				if (seaLOD)
				{
					if (useRenderers)
					{
						LODSeaChapter4.GetComponent<Renderer>().enabled = false;
						HDSeaChapter4.GetComponent<Renderer>().enabled = true;
					}
					else
					{
						LODSeaChapter4.SetActive(false);
						HDSeaChapter4.SetActive(true);
					}

					seaLOD = false;
				}
			}
		}

		public void EnableLensFlare()
		{
		}

		void GoneBelowChapter4()
		{
			below = true;

			SetChapter(4);
			AudioManager.Instance.UnderWater();
		}

		void GoneAboveChapter4()
		{
			below = false;
			SetChapter(5);
			AudioManager.Instance.AboveWater();
		}

		void GoneBelow()
		{
			// below is set before SetChapter, so the nested Chapter1CustomUpdate call does not
			// call GoneBelow again. That call re-runs the water, LOD and transparency checks in
			// the same frame.
			below = true;

			_bubbleParticles.enableEmission = true;
			_bubbleParticles.Play();
			SetChapter(1);
			Chapter1CustomUpdate();
		}

		void GoneAbove()
		{
			below = false;

			SetChapter(0);
		}


		void GoneBelowWater()
		{
			// Only bubbles and audio change; the chapter does not.
			belowWater = true;

			_bubbleParticles.enableEmission = true;
			_bubbleParticles.Play();
			AudioManager.Instance.UnderWater();
		}

		void GoneAboveWater()
		{
			belowWater = false;
			AudioManager.Instance.AboveWater();
			_bubbleParticles.Stop();
			_bubbleParticles.enableEmission = false;
		}


		public void ToggleAboveBelow(bool above = true)
		{
			// we're going to avoid SetActive with total object disabling in the editor since that can cause problems
			// instead we'll turn off and on renderers when in edit mode, since otherwise we don't have an easy way to check
			// the original state
			// when not in edit mode we can just do whatever we want since we'll start up fresh
			if (useRenderers)
			{
				for (int j = 0; j < _underWaterRenderers.Length; j++)
				{
					_underWaterRenderers[j].enabled = !above;
				}
				for (int j = 0; j < _aboveWaterRenderers.Length; j++)
				{
					_aboveWaterRenderers[j].enabled = above;
				}
			}
			else
			{
				for (int i = 0; i < underWaterOnly.Length; i++)
				{
					if (underWaterOnly[i] != null)
					{
						underWaterOnly[i].SetActive(!above);
					}

				}
				for (int i = 0; i < aboveWaterOnly.Length; i++)
				{
					if (aboveWaterOnly[i] != null)
					{
						aboveWaterOnly[i].SetActive(above);
					}
				}
			}
		}
		public void ToggleAboveBelowChapter4(bool above = true)
		{
			// Follows the same rule as ToggleAboveBelow, using the chapter 4 lists.
			if (useRenderers)
			{
				for (int j = 0; j < _underWaterRenderers4.Length; j++)
				{
					_underWaterRenderers4[j].enabled = !above;
				}
				for (int j = 0; j < _aboveWaterRenderers4.Length; j++)
				{
					_aboveWaterRenderers4[j].enabled = above;
				}
			}
			else
			{
				for (int i = 0; i < underWaterOnlyChapter4.Length; i++)
				{
					if (underWaterOnlyChapter4[i] != null)
					{
						underWaterOnlyChapter4[i].SetActive(!above);
					}

				}
				for (int i = 0; i < aboveWaterOnlyChapter4.Length; i++)
				{
					if (aboveWaterOnlyChapter4[i] != null)
					{
						aboveWaterOnlyChapter4[i].SetActive(above);
					}
				}
			}
		}

		// called by: GoneBelow, GoneAbove, GameSave
		public void SetChapter(int chapterNumber, bool fromMenu = false)
		{
			// A lower chapter never lowers the unlock record.
			if (MaxChapterUnlock < chapterNumber)
			{
				MaxChapterUnlock = chapterNumber;
				GameSave.Instance.SetMaxChapter(chapterNumber);
			}
			// Captured before _chapterNumber changes; the player-repositioning rule at the end
			// compares against it.
			int oldChapter = _chapterNumber;

			// temporary while switch to rt system, doing a hardswitch.
			if (!isTemp)
			{
				// from above water, go to chapter 3 under water
				if (chapterNumber == 4)
				{
					below = true;
				}
				// unparent anything from the previous chapter that we don't need to re-show or move
				for (int i = 0; i < chapterSettings[_chapterNumber].keepFromPreviousChapter.Length; i++)
				{
					// Objects the current chapter kept are handed back to the previous chapter
					// first. This indexes _chapterNumber - 1, so chapter 0 must have an empty keep
					// list.
					chapterSettings[_chapterNumber].keepFromPreviousChapter[i].transform.parent = chapterSettings[_chapterNumber - 1].chapter.transform;

					// fix because chapter 1 is bigger than 2, it hides some things but we need it to show
					if (chapterNumber == 1 && _chapterNumber == 2)
					{
						// Going from 2 back to 1, the handed-back objects go to chapter 1's
						// ScalePosition.
						chapterSettings[_chapterNumber].keepFromPreviousChapter[i].transform.localPosition = chapterSettings[chapterNumber].chapter.transform.Find("ScalePosition").localPosition;
					}
				}

				// since 0 and 1 are special cases (same chapter, 2 clickers), take care of those first
				// also, do the aboveBelow renderer disable
				if (chapterNumber <= 1)
				{
					// Chapter 0 shows the above-water objects and chapter 1 the under-water ones.
					ToggleAboveBelow(chapterNumber == 0);
				}
				if (chapterNumber >= 4)
				{
					ToggleAboveBelowChapter4(chapterNumber == 5);
				}

				Camera.main.GetComponent<CalculateDepth>().FogLookup = chapterSettings[chapterNumber].colourRamp;
				Camera.main.GetComponent<CalculateDepth>().Falloff = chapterSettings[chapterNumber].FallOff;

				if (chapterNumber != 0)
				{
					Camera.main.GetComponent<CalculateDepth>().FalloffCreature = chapterSettings[chapterNumber].FallOff;
				}
				else
				{
					// Chapter 0 borrows chapter 1's falloff for creatures.
					Camera.main.GetComponent<CalculateDepth>().FalloffCreature = chapterSettings[1].FallOff;
				}

				Camera.main.farClipPlane = chapterSettings[chapterNumber].farClipPlane;

				Camera.main.GetComponent<CalculateDepth>().ChapterChanged();

				Config.SetSelectorBeamScanRange(chapterSettings[chapterNumber].selectorBeamScanRange);

				if (Application.isPlaying)
				{
					// Config stores the range, and in play mode it is copied to the player's
					// selector beam.
					PlayerRig.Instance.SelectorBeam.RayScanRange = Config.SelectorBeamScanRange;
				}

				// figure out the state we're in - if we're still in the same chapter, we just want to do something very simple
				// turn on the current chapter (or its renderers)
				if (useRenderers && evenChapters)
				{
					for (int j = 0; j < _chapterRenderers[chapterNumber].Length; j++)
					{
						_chapterRenderers[chapterNumber][j].enabled = true;
					}
				}
				else
				{
					// The target chapter is shown before the others are hidden; none of the loops
					// below hide the target.
					chapterSettings[chapterNumber].chapter.SetActive(true);
					chapterSettings[chapterNumber].sideStories.SetActive(true);
				}

				// bookmark - depends on chapter number
				Vector3 oldPos = Vector3.zero;
				if (chapterNumber == 3)
				{
					oldPos = chapterSettings[2].chapter.transform.Find("KrillBallLocation").position;
				}


				// go through the chapters - turn off the ones that don't match this chapter
				// turn off means deactivating or turning off their renderers
				if (chapterNumber == 1 || chapterNumber == 0)
				{
					// we have to handle chapter two's dummy scaling object!
					for (int i = 0; i < chapterSettings[2].keepFromPreviousChapter.Length; i++)
					{
						// For chapter 0, chapter 2's kept objects go to chapter 1's ScalePosition;
						// for chapter 1 this loop changes nothing.
						if (chapterNumber == 0)
						{
							chapterSettings[2].keepFromPreviousChapter[i].transform.localPosition = chapterSettings[1].chapter.transform.Find("ScalePosition").localPosition;
						}
					}

					// Chapters 2–5 are hidden, so chapters 0 and 1 stay shown together and differ
					// only in their above/below objects.
					for (int i = 2; i < chapterSettings.Length; i++)
					{
						if (useRenderers && evenChapters)
						{
							for (int j = 0; j < _chapterRenderers[i].Length; j++)
							{
								_chapterRenderers[i][j].enabled = false;
							}
						}
						else
						{
							chapterSettings[i].chapter.SetActive(false);
							chapterSettings[i].sideStories.SetActive(false);
						}
					}
				}
				else if (chapterNumber == 4 || chapterNumber == 5)
				{
					// Chapters 0–3 are hidden, so chapters 4 and 5 stay shown together.
					for (int i = 0; i < 4; i++)
					{
						if (useRenderers && evenChapters)
						{
							for (int j = 0; j < _chapterRenderers[i].Length; j++)
							{
								_chapterRenderers[i][j].enabled = false;
							}
						}
						else
						{
							chapterSettings[i].chapter.SetActive(false);
							chapterSettings[i].sideStories.SetActive(false);
						}
					}

				}
				else
				{
					// For chapters 2 and 3, kept objects move under the target chapter; for
					// chapter 2 they go to its ScalePosition.
					for (int i = 0; i < chapterSettings[chapterNumber].keepFromPreviousChapter.Length; i++)
					{
						chapterSettings[chapterNumber].keepFromPreviousChapter[i].transform.parent = chapterSettings[chapterNumber].chapter.transform;
						if (chapterNumber == 2)
						{
							chapterSettings[chapterNumber].keepFromPreviousChapter[i].transform.localPosition = chapterSettings[chapterNumber].chapter.transform.Find("ScalePosition").localPosition;
						}
					}
					for (int i = 0; i < chapterSettings.Length; i++)
					{
						if (i != chapterNumber)
						{
							if (useRenderers && evenChapters)
							{
								for (int j = 0; j < _chapterRenderers[i].Length; j++)
								{
									_chapterRenderers[i][j].enabled = false;
								}
							}
							else
							{
								chapterSettings[i].chapter.SetActive(false);
								chapterSettings[i].sideStories.SetActive(false);
							}
						}
					}
				}

				// we can hit set chapter multiple times sometimes, in those cases we don't need to re-do anything
				// determine whether or not its the same as the currentchapter
				bool workToDo = (chapterNumber != _chapterNumber) ? true : false;

				// scale the dummy again
				if (!Application.isPlaying)
				{
					// In edit mode, chapter 2's kept objects sit at chapter 1's ScalePosition
					// unless chapter 2 itself is shown.
					if (chapterNumber != 2)
					{
						for (int i = 0; i < chapterSettings[2].keepFromPreviousChapter.Length; i++)
						{
							chapterSettings[2].keepFromPreviousChapter[i].transform.localPosition = chapterSettings[1].chapter.transform.Find("ScalePosition").localPosition;
						}
					}
					else
					{
						for (int i = 0; i < chapterSettings[2].keepFromPreviousChapter.Length; i++)
						{
							chapterSettings[2].keepFromPreviousChapter[i].transform.localPosition = chapterSettings[2].chapter.transform.Find("ScalePosition").localPosition;
						}
					}
				}

				// fix the player position and scale
				if (workToDo)
				{
					// These steps run only when the chapter actually changes. Entering chapter 2
					// in play mode shrinks the player to 0.002 at the ScaleToKrill/PlayerRig
					// marker.
					if (Application.isPlaying && chapterNumber == 2)
					{
						PlayerRig.Instance.transform.position = chapterSettings[2].chapter.transform.Find("ScaleToKrill/PlayerRig").position;
						PlayerRig.Instance.transform.localScale = new Vector3(0.002f, 0.002f, 0.002f);
					}
					if (chapterNumber == 3)
					{
						// Runs before _chapterNumber is updated, because the hack reads the old
						// chapter.
						SpecialChapterChangeHackFor2To3(oldPos);
					}

					_chapterNumber = chapterNumber;



					if (Application.isPlaying)
					{
						PlayMakerManager.Instance.ChapterChanged();
						AudioManager.Instance.ChapterChanged();
					}

				}

				// but for chapter one we want to ensure that, even though it's staying the same, we switch to the correct eyes
				// only if we're not in chapter 1 or chapter 5!
				if (Application.isPlaying && (_chapterNumber == 1 || _chapterNumber == 5))
				{
					// do nothing
				}
				else
				{
					if (Application.isPlaying)
					{
						// In play mode, chapters 1 and 5 never move the player. Returning 1→0 or
						// 5→4 returns early, which also skips the fromMenu and krill ball steps
						// below. Otherwise the object named PlayerRig moves to the chapter's
						// cameraStartPoint when one is set.
						if (_chapterNumber == 0 && oldChapter == 1)
						{
							return;
						}
						else if (_chapterNumber == 4 && oldChapter == 5)
						{
							return;
						}
					}

					if (chapterSettings[_chapterNumber].cameraStartPoint != null)
					{
						GameObject.Find("PlayerRig").transform.position = chapterSettings[_chapterNumber].cameraStartPoint.position;
					}
				}
			}

			if (fromMenu)
			{
				// Reapplies the chapter's player scale and krill ball placement; this runs even
				// for a temporary manager.
				SetInitialStates();
			}

			if (!Application.isPlaying)
			{
				// Edit-mode placement of the krill ball parent. Unlike SetInitialStates, this sets
				// the world position for chapter 3.
				if (_chapterNumber == 3)
				{
					_krillBall.transform.parent.position = new Vector3(0.0f, -10.0f, 0.0f);
				}
				else
				{
					_krillBall.transform.parent.position = chapterSettings[2].chapter.transform.Find("KrillBallLocation").position;
				}
			}
		}

		void SpecialChapterChangeHackFor2To3(Vector3 oldPos)
		{
			// Coming from chapter 2, chapter 3's start point is set to the player's current
			// position, so the later repositioning leaves the player in place.
			if (_chapterNumber == 2 && Application.isPlaying)
			{
				chapterSettings[3].cameraStartPoint.position = GameObject.Find("PlayerRig").transform.position;
			}
		}

		public int ChapterNumber
		{
			get { return _chapterNumber; }
		}

		public Tracking.Area GetInitialTrackingAreaForChapter(int chapterIndex)
		{
			// Chapters 4 and 5 share one area; any other index gives None.
			switch (chapterIndex)
			{
				case 0: return Tracking.Area.Chapter1Start;
				case 1: return Tracking.Area.Chapter1Main;
				case 2: return Tracking.Area.Chapter2;
				case 3: return Tracking.Area.Chapter3;
				case 4: return Tracking.Area.Chapter4Main;
				case 5: return Tracking.Area.Chapter4Main;
			}

			return Tracking.Area.None;
		}
	}

	/// <summary>
	/// Remembers an object's original parent while SetInitialRenderers parks it under the dummy.
	/// </summary>
	public class ParentLink
	{
		public Transform parent;
		public Transform me;
	}

	[System.Serializable]
	public class ChapterSettings
	{
		public string name;
		public Texture2D colourRamp;
		public int farClipPlane;
		public GameObject chapter;
		public GameObject sideStories;
		public Transform cameraStartPoint;
		public GameObject[] keepFromPreviousChapter;
		/// <summary>
		/// SetSeaTransparency and SetSeaTransparencyHighEnd replace the x component at runtime and
		/// keep y and z.
		/// </summary>
		public Vector3 FallOff = new Vector3(3.75f, 1.18f, 0.5f);
		public float selectorBeamScanRange = 8.0f;
	}

}
