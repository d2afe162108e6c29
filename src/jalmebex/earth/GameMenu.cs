/*
 * Runs the pause and chapter-select menu, which survives scene reloads and switches between
 * gameplay and menu. The first instance claims a static flag and persists. Each later copy
 * destroys itself. Setup runs in Start and again after every reload: it subscribes the event
 * handlers, finds the child panels and the cameras next to the main camera, and then either closes
 * the menu or blanks the main cameras. Show and Hide are mirror images: they freeze or restore
 * time, audio, subtitles, camera masks and the layers of the selector beam and arm. A chapter load
 * stores its target in _levelToLoad, reloads the active scene, then hands that number to
 * ChapterManager.
 */
using System;
using System.Collections;
using jalmebex.earth;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace jalmebex.earth{
	public class GameMenu : MonoBehaviour {

		/// <summary>
		/// While false, every guarded block runs. If set true, menu content, cameras and tracking
		/// are left alone, and the app button both opens and closes the menu.
		/// </summary>
		bool TESTHEADTRACKING = false;

		public Shader KrillShader;
		public ShaderVariantCollection krillCollection;

		GameObject _content;

		Camera _camera;
		Camera _mainCamera;
		Camera _echoCamera;

		bool _showing;

		SelectorBeam _selectorBeam;

		int _defaultEchoCullMask;
		int _defaultCullingMask;

		bool _mainCamHidden;

		ChapterMenu _chapterMenu;
		DiscoveryMenu _discoveryMenu;
		AboutScreen _about;

		Transform _intro;
		Transform _onBoarding;
		Transform _credits;

		int maxChapterUnlock = 0;

		public static bool isOnboarding;

		Vector3 offset;

		bool _saveHasBeenReset;

		Vector3 oldScale;

		/// <summary>
		/// Static, so it is shared by every copy. A second GameMenu, such as one that arrives with
		/// a reloaded scene, sees it set and destroys itself.
		/// </summary>
		static bool inited;

		InteractiveObject _lockedObject = null;

		bool _waitingForConfirm = false;

		/// <summary>
		/// -1 means no load is pending. LoadChapter accepts a new unforced request only at -1. The
		/// value is reset by CancelLevelLoad or at the end of the load coroutine.
		/// </summary>
		int _levelToLoad = -1;

		/// <summary>
		/// Colour handed to ScreenFadeManager.Resumed in Hide. Show fills it from Paused(), and it
		/// is set to clear when the menu is closed straight away. A chapter load sets it to black
		/// unless the load comes from a save reset.
		/// </summary>
		Color _colorPausedAt = Color.black;

		[SerializeField]
		AudioClip chapter2StartAudio, chapter3StartAudio;

		public static bool isShowing = false;

		void Awake () {
			if (!inited){
				inited = true;
			}else{
				Destroy(gameObject);
				return;
			}

			_content = transform.Find("Content").gameObject;
			
			// Puts the menu 5 units along world z from the rig. Start and LateUpdate both apply
			// it.
			offset = new Vector3(0f, 0, 5f);

			if (!TESTHEADTRACKING) {
				_showing = true;
				isShowing = true;

				// The first Hide sees this flag and reports Chapter1Start instead of a resume.
				isOnboarding = true;
			}
		}

		void Start () {
			// Keeps the menu alive through the reload that LoadYourAsyncScene performs.
			DontDestroyOnLoad(gameObject);

			Setup();

			// set initial position
			transform.position = PlayerRig.Instance.transform.position + offset;
		}

		public void AnimEventSFX(string command){
			switch(command){
				case "Close":
					Hide();

				break;
			}
		}

		void NextOnboarding(){
		}

		void Setup(){
			transform.localPosition = new Vector3(0,0,5);

			//listen to events
			GameEventManager.Instance.RegisterListener("LoadChapter1", LoadChapter1);
			GameEventManager.Instance.RegisterListener("LoadChapter2", LoadChapter2);
			GameEventManager.Instance.RegisterListener("LoadChapter3", LoadChapter3);
			GameEventManager.Instance.RegisterListener("LoadChapter4", LoadChapter4);
			GameEventManager.Instance.RegisterListener("CloseMenu", Hide);
			GameEventManager.Instance.RegisterListener("OpenDiscoveries", OpenDiscoveries);
			GameEventManager.Instance.RegisterListener("OpenCredits", OpenCredits);
			GameEventManager.Instance.RegisterListener("NextOnboarding", NextOnboarding);
			GameEventManager.Instance.RegisterListener("ResetSave", ResetSave);
			GameEventManager.Instance.RegisterListener("CancelReset", CancelReset);
			GameEventManager.Instance.RegisterListener("ConfirmReset", ConfirmReset);
			GameEventManager.Instance.RegisterListener("ConfirmLevelLoad", ConfirmLevelLoad);
			GameEventManager.Instance.RegisterListener("CancelLevelLoad", CancelLevelLoad);
			GameEventManager.Instance.RegisterListener("SelectLanguage", SelectLanguage);
			GameEventManager.Instance.RegisterListener("SelectLanguageCancel", SelectLanguageCancel);
			GameEventManager.Instance.RegisterListener("VoiceOver", ToggleVoiceOver);
			GameEventManager.Instance.RegisterListener("Subtitles", ToggleSubtitle);
			GameEventManager.Instance.RegisterListener("Back", Back);
			GameEventManager.Instance.RegisterListener("RestartApp", Show);
			GameEventManager.Instance.RegisterListener("ShowFullCredits", Credits);
			GameEventManager.Instance.RegisterListener("SetEnglish", SetEnglish);
			GameEventManager.Instance.RegisterListener("SetJapanese", SetJapanese);
			GameEventManager.Instance.RegisterListener("SetKorean", SetKorean);
			GameEventManager.Instance.RegisterListener("SetGerman", SetGerman);
			GameEventManager.Instance.RegisterListener("SetFrench", SetFrench);
			GameEventManager.Instance.RegisterListener("SetSpanish", SetSpanish);
			GameEventManager.Instance.RegisterListener("SetUS", SetUS);
			GameEventManager.Instance.RegisterListener("SetCanadian", SetCanadian);
			GameEventManager.Instance.RegisterListener("SetItalian", SetItalian);
			GameEventManager.Instance.RegisterListener("SetLatinAmerica", SetLatinAmerica);

			//get everything
			_chapterMenu = transform.Find("Content/ChaptersMenu").GetComponent<ChapterMenu>();
			_discoveryMenu = transform.Find("Content/Discoveries").GetComponent<DiscoveryMenu>();
			_about = transform.Find("Content/SettingsAbout").GetComponent<AboutScreen>();

			_intro = transform.Find("Content/Intro");
			_onBoarding = transform.Find("Content/Onboarding");
			_credits = transform.Find("Content/Credits");

			// Both cameras are looked up as siblings of Camera.main under its parent. Each Setup
			// fetches them again, because a reload replaces them.
			_camera = Camera.main.transform.parent.Find("MenuCamera").GetComponent<Camera>();
			_mainCamera = Camera.main;
			_echoCamera = Camera.main.transform.parent.Find("EchoVisionCamera").GetComponent<Camera>();
			// After a reload these are the new scene's cameras, which nothing has blanked yet.
			_mainCamHidden = false;

			_selectorBeam = PlayerRig.Instance.SelectorBeam;

			// The saved unlock level is copied into ChapterManager here and copied back in
			// LoadChapter before each reload.
			ChapterManager.Instance.MaxChapterUnlock = GameSave.Instance.maxChapterUnlock;

			if (!TESTHEADTRACKING) {
				_selectorBeam.SetCursorLayer(16);
				PlayerRig.Instance.Arm.SetLayer(16, true);

				// In a reloaded scene with ChapterNumber 2, for example, the menu closes at once
				// with a clear fade. At chapter 0 it stays open and the game cameras are blanked.
				if (ChapterManager.Instance.ChapterNumber > 0){
					_colorPausedAt = Color.clear;
					Hide();
				}else
					HideMainCamera();
			}

			if (isOnboarding){
				Tracking.TrackEnterArea(Tracking.Area.Onboarding, false);
			}

		}

		/// <summary>
		/// Each language event stores a fixed index and then notifies LanguageManager.
		/// </summary>
		void SetEnglish(){
			LanguageManager.language = 0;
			LanguageManager.Instance.LanguageChanged();
		}
		void SetJapanese() {
			LanguageManager.language = 1;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetKorean() {
			LanguageManager.language = 2;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetGerman() {
			LanguageManager.language = 3;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetFrench() {
			LanguageManager.language = 4;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetSpanish() {
			LanguageManager.language = 5;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetUS() {
			LanguageManager.language = 6;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetCanadian() {
			LanguageManager.language = 7;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetItalian() {
			LanguageManager.language = 8;
			LanguageManager.Instance.LanguageChanged();
		}

		void SetLatinAmerica() {
			LanguageManager.language = 9;
			LanguageManager.Instance.LanguageChanged();
		}

		

		void ToggleVoiceOver(){
			GameSave.Instance.ToggleVoiceOver();
		}

		void ToggleSubtitle(){
			GameSave.Instance.ToggleSubtitles();
		}

		/// <summary>
		/// The flag makes repeated ResetSave events reset only once, until ConfirmReset clears it.
		/// The forced load of chapter 0 skips the warnings, and fromResetingSave keeps the current
		/// fade colour.
		/// </summary>
		void ResetSave(){	
			if (!_saveHasBeenReset){
				GameSave.Instance.ResetData();
				_chapterMenu.SaveReset();
				_about.ResetSave();
				LoadChapter(0, true, true);
				_saveHasBeenReset = true;
			}
		}

		void ConfirmReset(){
			_saveHasBeenReset = false;
			_about.ConfirmReset();
		}

		void CancelReset(){
			_about.CancelReset();
		}

		void SelectLanguage(){
			_about.SelectLanguage();
		}

		void SelectLanguageCancel(){
			_about.SelectLanguageCancel();
		}

		/// <summary>
		/// This and the panel methods below each leave exactly one of the six content panels
		/// active.
		/// </summary>
		void Credits(){
			_chapterMenu.gameObject.SetActive(false);
			_discoveryMenu.gameObject.SetActive(false);
			_about.gameObject.SetActive(false);
			_intro.gameObject.SetActive(false);
			_onBoarding.gameObject.SetActive(false);
			_credits.gameObject.SetActive(true);
		}

		void Back(){
			_chapterMenu.gameObject.SetActive(true);
			_discoveryMenu.gameObject.SetActive(false);
			_about.gameObject.SetActive(false);
			_intro.gameObject.SetActive(false);
			_onBoarding.gameObject.SetActive(false);
			_credits.gameObject.SetActive(false);
		}

		void OpenDiscoveries(){
			_chapterMenu.gameObject.SetActive(false);
			_discoveryMenu.gameObject.SetActive(true);
			_about.gameObject.SetActive(false);
			_intro.gameObject.SetActive(false);
			_onBoarding.gameObject.SetActive(false);
			_credits.gameObject.SetActive(false);
			_discoveryMenu.Open();
		}

		void OpenCredits(){
			_chapterMenu.gameObject.SetActive(false);
			_discoveryMenu.gameObject.SetActive(false);
			_about.gameObject.SetActive(true);
			_intro.gameObject.SetActive(false);
			_onBoarding.gameObject.SetActive(false);
			_credits.gameObject.SetActive(false);
		}

		void OpenChapter(){
			_chapterMenu.gameObject.SetActive(true);
			_discoveryMenu.gameObject.SetActive(false);
			_about.gameObject.SetActive(false);
			_intro.gameObject.SetActive(false);
			_onBoarding.gameObject.SetActive(false);
			_chapterMenu.Open();
			_credits.gameObject.SetActive(false);
		}

		/// <summary>
		/// Hides game rendering by setting culling masks to 0 and storing the old masks. The flag
		/// stops a second call from overwriting a stored mask with 0. So hide, hide, show still
		/// restores the original masks.
		/// </summary>
		void HideMainCamera(){
			if (!_mainCamHidden){
				_mainCamHidden = true;

				if (_mainCamera != null){
					_defaultCullingMask = _mainCamera.cullingMask;
					_mainCamera.cullingMask = 0;
				}
				
				if (_echoCamera != null){
					_defaultEchoCullMask = _echoCamera.cullingMask;
					_echoCamera.cullingMask = 0;
				}
			}
		}

		void ShowMainCamera(){
			if (_mainCamHidden){
				_mainCamHidden = false;
				
				if (_mainCamera != null){
					_mainCamera.cullingMask = _defaultCullingMask;
				}
				
				if (_echoCamera != null){
					_echoCamera.cullingMask = _defaultEchoCullMask;
				}
			}
		}

		/// <summary>
		/// timeScale 0 freezes scaled time. The load coroutine therefore waits in realtime seconds.
		/// </summary>
		void Show(){

			Time.timeScale = 0;

			if (!TESTHEADTRACKING) {
				_content.SetActive(true);
				OpenChapter();
				HideMainCamera();
			}

			_showing = true;
			isShowing = true;

			if (!TESTHEADTRACKING) {
				_selectorBeam.EnterMenu();
				Tracking.TrackPause();
				PlayerRig.Instance.Arm.SetLayer(16, true);
				PlayerRig.Instance.transform.localScale = Vector3.one;
			}

			GameEventManager.Instance.BroadcastEvent("Pause");
			if (!TESTHEADTRACKING) {
				_colorPausedAt = ScreenFadeManager.Instance.Paused();
			}

			AudioManager.Instance.Pause();
			SubtitleManager.Instance.Pause();
		}

		/// <summary>
		/// Ordered as the reverse of Show: tracking, Resume broadcast, fade, time, cameras and
		/// layers, then audio and subtitles.
		/// </summary>
		void Hide(){

			if (!TESTHEADTRACKING) {
				if (isOnboarding){
					Tracking.TrackEnterArea(Tracking.Area.Chapter1Start, false);
					isOnboarding = false;
				}else{
					Tracking.TrackResume();
				}
			}

			GameEventManager.Instance.BroadcastEvent("Resume");
			if (!TESTHEADTRACKING) {
				ScreenFadeManager.Instance.Resumed(_colorPausedAt);
			}

			Time.timeScale = 1;

			isShowing = false;

			if (!TESTHEADTRACKING) {
				ShowMainCamera();
				_content.SetActive(false);
				_selectorBeam.LeaveMenu();
				PlayerRig.Instance.Arm.SetLayer(2, true);
			}

			_showing = false;

			AudioManager.Instance.Resume();
			SubtitleManager.Instance.Resume();
		}

		/// <summary>
		/// Outside the editor, the app button only opens the menu. Closing it then relies on events
		/// such as CloseMenu, or a chapter being selected.
		/// </summary>
		void Update () {
			//toggle on off
			if (ControllerDevice.Active.GetAppButtonDown()){
				if (!_showing){
					Show();
				}else{
					if (TESTHEADTRACKING){
						Hide();
					}else{
						//if editor, hitting esc resumes game
						if (Application.isEditor){
							_colorPausedAt = Color.clear;
							Hide();
						}
					}
				}
			}

			//dirty hack to forcefully keep the player's scale what it should be while this window is opened
			if (_showing){
				PlayerRig.Instance.transform.localScale = Vector3.one;
			}

		}
 		/// <summary>
 		/// Runs after Update, so the menu follows the rig's position for the current frame.
 		/// </summary>
 		void LateUpdate () {
			if (_showing){
				transform.position = PlayerRig.Instance.transform.position + offset;
			}
		}

		/// <summary>
		/// Loads the chapter that LoadChapter stored before it raised the warning, and forces it
		/// past the checks.
		/// </summary>
		void ConfirmLevelLoad(){
			if (_waitingForConfirm){
				_waitingForConfirm = false;
				_chapterMenu.GetComponent<Animator>().SetBool("RestartChapter", true);
				_chapterMenu.GetComponent<Animator>().SetTrigger("Confirm");
				LoadChapter(_levelToLoad, true);
			}
		}

		void CancelLevelLoad(){

			if (_waitingForConfirm){
				_waitingForConfirm = false;
				_levelToLoad = -1;
				_chapterMenu.GetComponent<Animator>().SetTrigger("Confirm");
			}
		}

		/// <summary>
		/// _levelToLoad is assigned before the checks so a warning can keep it for
		/// ConfirmLevelLoad. Example: at ChapterNumber 2, choosing 2 warns, leaving _levelToLoad at
		/// 2 and _waitingForConfirm true. Unforced requests are then ignored until a confirm loads
		/// chapter 2 or a cancel resets to -1.
		/// </summary>
		void LoadChapter(int num, bool force = false, bool fromResetingSave = false){

			if (_levelToLoad == -1 || force){
				_levelToLoad = num;
				if (!force){
					// exceptions:
					// Ch 0 -> [0] is only available when initial ch is Assimilate (ChapterNumber 1)
					if (num == 0 && ChapterManager.Instance.ChapterNumber <= 1){
						ShowWarning();
						return;
					}

					// Chapter 4 is refused when the current chapter is 4 or higher.
					if (num == 4 && ChapterManager.Instance.ChapterNumber >= 4){
						ShowWarning();
						return;
					}

					if (num == ChapterManager.Instance.ChapterNumber){
						ShowWarning();
						return;
					}

				}

				GameSave.Instance.maxChapterUnlock = ChapterManager.Instance.MaxChapterUnlock;
				_chapterMenu.GetComponent<Animator>().SetTrigger("SelectChapter");
				StartCoroutine(LoadYourAsyncScene());

				// Subscribed for one reload only, because OnSceneLoaded unsubscribes itself.
				SceneManager.sceneLoaded += OnSceneLoaded;

				if (!fromResetingSave){
					_colorPausedAt = Color.black;
				}
			}

		}

		void ShowWarning(){
			_waitingForConfirm = true;
			_chapterMenu.GetComponent<Animator>().SetTrigger("Confirm");
		}

		/// <summary>
		/// Setup has to run again here so the menu picks up the reloaded scene's cameras, rig and
		/// managers.
		/// </summary>
		void OnSceneLoaded(Scene scene, LoadSceneMode mode){
			LanguageManager.Instance.LevelReloaded();
			Setup();
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}

		/// <summary>
		/// Waits 2 real seconds while time is paused, then reloads the current scene rather than a
		/// chapter-specific one. SetChapter chooses the chapter afterwards.
		/// </summary>
		IEnumerator LoadYourAsyncScene(){
			yield return new WaitForSecondsRealtime(2f);

			var asyncLoad = SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().name, LoadSceneMode.Single);

			// Wait until the asynchronous scene fully loads
			while (!asyncLoad.isDone)
			{
			    yield return null;
			}

			Tracking.TrackEnterArea(ChapterManager.Instance.GetInitialTrackingAreaForChapter(_levelToLoad), true);

			ChapterManager.Instance.SetChapter(_levelToLoad, true);

			// For chapter 3, the krill ball's AudioSource plays chapter3StartAudio starting 5
			// seconds into the clip.
			if (_levelToLoad == 3){
				var source = ChapterManager.Instance._krillBall.GetComponent<AudioSource>();
				source.clip = chapter3StartAudio;
				source.Play();
				source.time = 5;
			}

			_levelToLoad = -1;
     
		}

		/// <summary>
		/// The four chapter events map to indices 0, 2, 3 and 4.
		/// </summary>
		void LoadChapter1(){
			LoadChapter(0);
		}

		void LoadChapter2(){
			LoadChapter(2);
		}

		void LoadChapter3(){
			LoadChapter(3);
		}

		void LoadChapter4(){
			LoadChapter(4);
		}
	}
}
