/*
 * Plays gameplay sound effects through AudioManager as the audio section with ID 4. Instance
 * fetches the registered section, or creates and registers one. The private constructor builds
 * SoundQueues of generated clip names for the professor, per-ingredient explosions, shockwaves and
 * per-ingredient drag sounds. Queued methods take their next clip from a queue, while the others
 * pick a random numbered clip or play a fixed name. The score-count loop is started and stopped
 * through a fixed key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PEXGameplayAudio : AudioManager.AudioSection
{
	#region - those attributes are required by the AudioSection
	/// <summary>
	/// Instance looks the section up by this ID, and the ID property exposes it to AudioManager.
	/// </summary>
	public static readonly int sectionId = 4;
	public int ID {
		get {
			return sectionId;
		}
	}
	#endregion
	#region sound resource id

	public static class Sounds
	{
		public const string scoreUpdate_potions = "points_update";
		public const string scoreUpdate_tokens = "points_update_token";
		public const string profRoot = "prof_help_"; // prof_help_range(0,N)
		/// <summary>
		/// The constructor replaces &lt;mtype&gt; and &lt;sindex&gt;, so ingredient 2 with sound 5
		/// gives i2_pop_5.
		/// </summary>
		public const string marbleExpTemplate = "i<mtype>_pop_<sindex>"; // imtype_pop_isindex
		public const string shockwaveRoot = "i_pop_shockWave_"; // i_pop_shockWave_range(0,N)
		public const string draggableTemplate = "i<mtype>_draggable_<sindex>";
	}
	#endregion
	#region sound queue containers
	/// <summary>
	/// Number of per-ingredient queues, so the marbleType passed to PlayMarbleExplosion or
	/// PlayDraggable must be 0 to 3.
	/// </summary>
	const int ingredientsTypeCount = 4;

	const int profSoundCount = 7;
	SoundQueue professorSounds;

	const int marbleSoundCount = 8;
	const int marbleRandomRepetitionGap = 3;
	List<SoundQueue> marbleExplosionsSounds;

	const int shockwaveSoundCount = 6;
	const int shockwaveRandomRepetitionGap = 3;
	SoundQueue shockwaveQueue;
	/// <summary>
	/// Set while a shockwave is playing, so that a burst of explosions starts only one shockwave at
	/// a time.
	/// </summary>
	bool shockwaveSoundGuard;

	const int draggablesSoundCount = 8;
	List<SoundQueue> draggablesSounds;

	const int metalSignUpdateSoundCount = 4;

	const int increasePotionSoundCount = 11;
	const int increaseStorageSoundCount = 8;
	const int increaseFlaskSoundCount = 8;

	const int marbleShineSoundCount = 2;
	const int marbleLavaExplosionCount = 3;

	#endregion
	#region loops

	const string loopKey_ScoreCount = "LK_SCRCNT";

	#endregion

	#region public methods

	public static PEXGameplayAudio Instance {
		get {
			// A section registered under this ID but of another type casts to null, and a new
			// instance is then created and registered.
			var uiSsoundSection = AudioManager.GetSection(sectionId) as PEXGameplayAudio;
			if (uiSsoundSection == null) {
				uiSsoundSection = new PEXGameplayAudio();
				AudioManager.RegisterSection(uiSsoundSection);
			}
			return uiSsoundSection;
		}
	}

	public void PlayProfessorSound()
	{
		AudioManager.PlayParallel(professorSounds.GetNext());
	}

	public void PlayScoreUpdate_Potion()
	{
		// Same string as Sounds.scoreUpdate_potions.
		AudioManager.PlayParallel("points_update");
	}

	public void PlayScoreUpdate_Token()
	{
		AudioManager.PlayParallel("points_update_token");
	}

	public void PlayMarbleShine()
	{
		// Random.Range with ints excludes the maximum, so this picks grid_shine_0 or grid_shine_1.
		int index = UnityEngine.Random.Range(0, marbleShineSoundCount);
		AudioManager.PlayParallel("grid_shine_" + index);
	}

	public void PlayMarbleExplosion(int marbleType)
	{
		AudioManager.PlayParallel(marbleExplosionsSounds[marbleType].GetNext());
		// here we could call to the shockwave sounds
		if (shockwaveSoundGuard == false) {
			shockwaveSoundGuard =true;
			AudioManager.PlayParallel(shockwaveQueue.GetNext(), () => shockwaveSoundGuard = false);
		}
	}

	public void PlayMarbleLavaExplosion()
	{
		int index = UnityEngine.Random.Range(0, marbleLavaExplosionCount);
		AudioManager.PlayParallel("i_lava_" + index);
	}

	public void PlayDraggable(int marbleType)
	{
		string sound = draggablesSounds[marbleType].GetNext();
		AudioManager.PlayParallel(sound);
	}

	public void PlayStorageIncrease()
	{
		// The integer Range excludes its upper bound, so clips run from storage_increase_0 to
		// storage_increase_7.
		string sound = "storage_increase_" + UnityEngine.Random.Range(0, increaseStorageSoundCount);
		AudioManager.PlayParallel(sound);
	}

	public void PlayPotionIncrease()
	{
		string sound = "potion_increase_" + UnityEngine.Random.Range(0, increasePotionSoundCount);
		AudioManager.PlayParallel(sound);
	}

	public void PlayFlaskIncrease()
	{
		string sound = "flask_increase_" + UnityEngine.Random.Range(0, increaseFlaskSoundCount);
		AudioManager.PlayParallel(sound);
	}

	public void PlayNotification_PotionActivation(int potionType)
	{
		// The potion type is appended directly to the clip name, with no range check here.
		string sound = "notificaton_activation_" + potionType;
		AudioManager.PlayParallel(sound);
	}

	public void PlayMetalSignUpdate()
	{
		string sound = "sign_update_" + UnityEngine.Random.Range(0, metalSignUpdateSoundCount);
		AudioManager.PlayParallel(sound);
	}

	public void Loop_ScoreCount (bool play)
	{
		if (play) {
			// The loop is registered under loopKey_ScoreCount, so StopLoop with the same key can
			// end it.
			AudioManager.PlayLoop(loopKey_ScoreCount, "points_endGame_count_loop");
		}
		else {
			AudioManager.StopLoop(loopKey_ScoreCount);
		}
	}

	public void PlayPlayerScorePartialResult()
	{
		// Uses the same clip as PlayScoreUpdate_Potion, while the last partial result uses the
		// token clip.
		AudioManager.PlayParallel("points_update");
	}

	public void PlayPlayerScoreLastPartialResult()
	{
		AudioManager.PlayParallel("points_update_token");
	}

	#endregion

	#region private methods

	/// <summary>
	/// Private, so sections come only from Instance. Names go into each queue in index order, for
	/// example seven professor clips from prof_help_0 to prof_help_6.
	/// </summary>
	PEXGameplayAudio()
	{
		// professor code 
		List<string> profSounds = new List<string>();
		for (int i = 0; i < profSoundCount; ++i) {
			profSounds.Add("prof_help_" + i);
		}
		this.professorSounds = new SoundQueue (profSounds, true);
		// molecule sounds
		marbleExplosionsSounds = new List<SoundQueue> ();
		for (int i = 0; i < ingredientsTypeCount; ++i) {
			List<string> anIngredientTypeExplosionSounds = new List<string> ();
			// The type is substituted once per ingredient, then each sound index fills the
			// remaining placeholder, giving eight names per type.
			var template = Sounds.marbleExpTemplate.Replace ("<mtype>", i.ToString ());
			for (int j = 0; j < marbleSoundCount; j++) {
				anIngredientTypeExplosionSounds.Add ( 
					template.Replace ("<sindex>", j.ToString ())
				);
			} // foreach sound file needed
			// The explosion and shockwave queues pass a repetition gap of 3, while the professor
			// and draggable queues use the two-argument constructor.
			marbleExplosionsSounds.Add (new SoundQueue (anIngredientTypeExplosionSounds, true, marbleRandomRepetitionGap));
		} // foreach marble type
		// shockwave code 
		shockwaveSoundGuard = false;
		List<string> sWaveSounds = new List<string>();
		for (int i = 0; i < shockwaveSoundCount; ++i) {
			sWaveSounds.Add("i_pop_shockWave_" + i);
		}
		this.shockwaveQueue = new SoundQueue (sWaveSounds, true, shockwaveRandomRepetitionGap);
		// draggables code 
		draggablesSounds = new List<SoundQueue> ();
		for (int i = 0; i < ingredientsTypeCount; ++i) {
			var anIngredientDraggableSounds = new List<string> ();
			var template = Sounds.draggableTemplate.Replace ("<mtype>", i.ToString ());
			for (int j = 0; j < draggablesSoundCount; j++) {
				anIngredientDraggableSounds.Add (
					template.Replace ("<sindex>", j.ToString ())
				);
			} // foreach sound file needed
			draggablesSounds.Add (new SoundQueue (anIngredientDraggableSounds, true));
		} // foreach draggable type
	}
	#endregion
}
