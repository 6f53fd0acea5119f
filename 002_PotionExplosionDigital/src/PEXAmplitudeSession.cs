/*
 * Tracks screen navigation and tutorial progress for analytics, and sends each as an Amplitude
 * event built from an attribute dictionary. A lazily created singleton holds the current screen,
 * its landing time, a running screen count and the screen that was left when the app went to the
 * background. Resuming then reports a return to that saved screen. Tutorial steps stay open in a
 * shared dictionary until the next step, completion or an abort closes and logs them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PEXAmplitudeSession
{
	/// <summary>
	/// Key for a step's start time in the open-step dictionary; it is removed before the event is
	/// logged.
	/// </summary>
	private const string tutorialStepStartingTime = "TSST";

	private static PEXAmplitudeSession _instance;
	public static PEXAmplitudeSession Instance
	{
		get
		{
			if(_instance == null)
				_instance = new PEXAmplitudeSession();
			return _instance;
		}
	}

	private PEXAmplitude.Screens currentScreen;
	private PEXAmplitude.Screens lastActiveScreen;
	private DateTime currentScreenLandingTime;
	private int screenCount;
	private Dictionary<string, object> tCurrentStepEventValues;

	private PEXAmplitudeSession()
	{
		currentScreen = PEXAmplitude.Screens.NA;
		lastActiveScreen = PEXAmplitude.Screens.NA;
		currentScreenLandingTime = DateTime.Now;
		screenCount = 0;
		tCurrentStepEventValues = new Dictionary<string, object>();
	}

	/// <summary>
	/// The int cast truncates, so 12.9 seconds on a screen reports 12.
	/// </summary>
	private int getCurrentPermanence(DateTime landingTime)
	{
		// Get previous screen permanence, return in seconds
		return (int) landingTime.Subtract(currentScreenLandingTime).TotalSeconds;
	}

	private int landOnScreen(PEXAmplitude.Screens screen, DateTime landingTime)
	{
		// Entering the background saves the screen being left; landing anywhere else clears it.
		if (screen == PEXAmplitude.Screens.OS_BACKGROUND)
			lastActiveScreen = currentScreen;
		else if (lastActiveScreen != PEXAmplitude.Screens.NA)
			lastActiveScreen = PEXAmplitude.Screens.NA;

		screenCount++;
		currentScreen = screen;
		currentScreenLandingTime = landingTime;
		return screenCount;
	}

	public static void RegisterNextScreen(PEXAmplitude.Screens screen, PEXAmplitude.ScreenEntry entrySignature)
	{
		DateTime landingTime = DateTime.Now;
		// Permanence and the previous screen must be read before landOnScreen overwrites them.
		// _instance is already set here because Instance was just read.
		int screenPermanence = Instance.getCurrentPermanence (landingTime);

		Dictionary<string, object> eventValues = new Dictionary<string, object>();
		eventValues.Add (PEXAmplitude.Attributes.Screens.SCREEN_CURRENT, screen.ToString());
		eventValues.Add (PEXAmplitude.Attributes.Screens.SCREEN_PREVIOUS, _instance.currentScreen.ToString());
		eventValues.Add (PEXAmplitude.Attributes.Screens.SCREEN_PREVIOUS_NAV_ACTION, entrySignature.ToString());
		eventValues.Add (PEXAmplitude.Attributes.Screens.SCREEN_PREVIOUS_TIME_SEC, screenPermanence);
		eventValues.Add (PEXAmplitude.Attributes.Screens.SCREEN_COUNT, _instance.landOnScreen (screen, landingTime));

		Amplitude.Instance.logEvent (PEXAmplitude.Events.SCREEN_DISPLAY, eventValues);
	}

	public static void GoToBackground()
	{
		RegisterNextScreen(PEXAmplitude.Screens.OS_BACKGROUND, PEXAmplitude.ScreenEntry.BACKGROUND_ENTER);
	}

	public static void GoToForeground()
	{
		// Reports NA as the screen when nothing was saved by GoToBackground.
		RegisterNextScreen(Instance.lastActiveScreen, PEXAmplitude.ScreenEntry.BACKGROUND_EXIT);

		Dictionary<string, object> eventValues = new Dictionary<string, object>();
		eventValues.Add(PEXAmplitude.Attributes.LAUNCH_METHOD, "resume");

		Amplitude.Instance.logEvent (PEXAmplitude.Events.APP_BOOT, eventValues);
	}

	private void closeCurrentTutorialStep(bool isFinalStep, string status)
	{
		// An empty dictionary means no step is open, so nothing is logged. Either way a new
		// dictionary replaces it afterwards.
		if (tCurrentStepEventValues.Keys.Count > 0) {

			// Get duration of the step
			DateTime timeStepStarted = (DateTime) tCurrentStepEventValues[tutorialStepStartingTime];
			tCurrentStepEventValues.Remove (tutorialStepStartingTime);
			int durationInSeconds = (int) DateTime.Now.Subtract(timeStepStarted).TotalSeconds;

			// Set all needed properties for the TUTORIAL_STEP event
			tCurrentStepEventValues.Add (PEXAmplitude.Attributes.Tutorial.STEP_STATUS, status);
			tCurrentStepEventValues.Add (PEXAmplitude.Attributes.Tutorial.TIME_ON_STEP, durationInSeconds);
			tCurrentStepEventValues.Add (PEXAmplitude.Attributes.Tutorial.IS_TUTO_COMPLETE, isFinalStep);

			// And log the event!
			Amplitude.Instance.logEvent (PEXAmplitude.Events.TUTORIAL_STEP, tCurrentStepEventValues);

		}

		tCurrentStepEventValues = new Dictionary<string, object> ();
	}

	private void openTutorialStep(int chapterIndex)
	{
		// Keep track of the time the tutorial step starts
		tCurrentStepEventValues.Add (tutorialStepStartingTime, DateTime.Now);

		// And set the step ID abd Sequence number properties
		tCurrentStepEventValues.Add (PEXAmplitude.Attributes.Tutorial.STEP_ID, PEXAmplitude.Parameters.Tutorial.STEP_ID [chapterIndex]);
		// The chapter index also indexes the STEP_ID table and is sent as a float.
		tCurrentStepEventValues.Add (PEXAmplitude.Attributes.Tutorial.STEP_SEQUENCE_NUMBER, (float) chapterIndex);
	}

	public static void TutorialRegisterStep(int chapterIndex)
	{
		// Close previous step and register as completed
		Instance.closeCurrentTutorialStep(false, PEXAmplitude.Parameters.Tutorial.STEP_STATUS_COMPLETE);
		// Open next step and prepare the register event
		Instance.openTutorialStep(chapterIndex);
	}

	public static void TutorialCompleted()
	{
		// No step is opened after this, so a later abort logs nothing.
		Instance.closeCurrentTutorialStep (true, PEXAmplitude.Parameters.Tutorial.STEP_STATUS_COMPLETE);
	}

	public static void TutorialAbort()
	{
		Instance.closeCurrentTutorialStep (false, PEXAmplitude.Parameters.Tutorial.STEP_STATUS_ABORTED);
	}
}
