/*
 * Acts as the application object. It holds the save data and a CommonAudio that scenes reach
 * through the static audio property. At Awake it creates a fresh save and connects the Google
 * Analytics component and the Facebook SDK. Scene loads are logged as screens, and events and
 * errors are forwarded to analytics only when that component was found in the scene.
 */
using UnityEngine;
using System;
using Lantevan;
using Facebook.Unity;

[Serializable]
public class EvdavioWorldApp : Lantevan.App {
	public EvdavioWorldSave save;
	
	public AudioClip tapSound;
	public CommonAudio commonAudio = new CommonAudio();

	public static CommonAudio audio
	{
		// Casts the app singleton; if it is not an EvdavioWorldApp, the cast gives null and the
		// member access throws.
		get { return (Lantevan.App.instance as EvdavioWorldApp).commonAudio; }
	}

	private GoogleAnalyticsV4 _analytics;
	
	public void CreateNewSave() {
		save = new EvdavioWorldSave();
	}
	
	public static void PlayTapSound() {
		EvdavioWorldApp app = Lantevan.App.instance as EvdavioWorldApp;
		// The cast yields null when the running app is not a EvdavioWorldApp, so the sound is
		// skipped rather than throwing.
		if (app && app.tapSound != null && scene != null) {
			scene.audio.Play(app.tapSound, 1, false, true);
		}
	}

	protected override void Awake() {
		base.Awake();
		// A fresh save is created here, before any Start, so scenes reading save while they wake
		// never see null.
		CreateNewSave();
		InitGoogleAnalytics();
		InitFacebook();
	}

	protected override void SceneLoaded(Scene scene) {
		base.SceneLoaded(scene);
		if (_analytics != null) {
			_analytics.LogScreen(scene.sceneName);
		}
	}
	
	private void InitGoogleAnalytics() {
		// Analytics is optional; every logging method checks _analytics for null, so a scene
		// without the component simply logs nothing.
		_analytics = FindObjectOfType<GoogleAnalyticsV4>();
		if (_analytics != null) {
			_analytics.bundleIdentifier = Application.bundleIdentifier;
			_analytics.bundleVersion = Application.version;
			_analytics.productName = Application.productName;
		}
	}

	private void InitFacebook() {
		if (!FB.IsInitialized) {
			// FacebookActivated runs once initialisation finishes; UnityHidden runs when Facebook
			// UI hides or shows the game.
			FB.Init(FacebookActivated, UnityHidden, null);
		} else {
			FacebookActivated();
		}
	}

	private void UnityHidden(bool gameShown) {
		// Freezes game time while Facebook UI covers the game and resumes it when the game is
		// shown again.
		Time.timeScale = gameShown ? 1 : 0;
	}

	private void FacebookActivated() {
		if (FB.IsInitialized) {
			FB.ActivateApp();
		}
	}

	protected override void Start() {
		base.Start();
	}

	public override void LogEvent(string category, string action = null, string label = null, int value = 0) {
		if (_analytics != null) {
			_analytics.LogEvent(category, action, label, value);
		}
	}

	protected override void LogError(string message, string stack) {
		base.LogError(message, stack);
		if (_analytics != null) {
			// Message and stack are joined with a space, and the true flag reports the error as
			// fatal.
			_analytics.LogException(message + " " + stack, true);
		}
	}
}
