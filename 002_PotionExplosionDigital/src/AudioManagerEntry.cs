/*
 * Gives a component instance methods that call the static AudioManager methods, so they can be
 * wired from the editor. The click methods play fixed one-shot clip names through the shared
 * source, which cuts off any clip still playing on it.
 */
using UnityEngine;

public class AudioManagerEntry : MonoBehaviour {
    public void PlaySound(string soundName)
    {
        AudioManager.PlayOneShootAudio(soundName);
    }

	public void PlayClickConfirm()
	{
		AudioManager.PlayOneShootAudio("button_confirm");
	}

	public void PlayClickBack()
	{
		AudioManager.PlayOneShootAudio("button_back");
	}

	public void PlayClickDelete()
	{
		AudioManager.PlayOneShootAudio("button_delete");
	}

    public void PlayParallelSound(string soundName)
    {
        AudioManager.PlayParallel(soundName);
    }

    public void PlayMainMusic(string clipName)
    {
        AudioManager.PlayMainMusic(clipName);
    }

    public void PlayParallelSoundLoop(string clipName)
    {
        // The clip name is also the loop key, so repeat calls for a clip already looping do
        // nothing until StopParallelSoundLoop fades it out.
        AudioManager.PlayLoop(clipName, clipName);
    }

    public void StopParallelSoundLoop(string clipName)
    {
		AudioManager.StopLoop(clipName);
    }
}
