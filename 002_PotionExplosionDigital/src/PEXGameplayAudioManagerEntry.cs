/*
 * AudioClipPlay plays its AudioSource when asked, and can switch that source off once the clip has
 * finished. PEXGameplayAudioManagerEntry starts named sounds through AudioManager.PlayParallel,
 * passing "Sound" with each one.
 */
using UnityEngine;
using System;
using System.Collections;

public class AudioClipPlay : MonoBehaviour {
    public AudioSource source;

    void Awake(){
        // If no source was assigned, uses the AudioSource on the same object.
        if (source==null) source = GetComponent<AudioSource>();
    }
    // Use this for initialization
    void Start () {

    }

    public void Play(){
        source.Play();
    }

    public void PlayAndDeactivate(){
        StartCoroutine(playAndDeactivateSequence());
    }

    private IEnumerator playAndDeactivateSequence(){
        source.Play();
        // Waits for the clip's full length in seconds before disabling the source.
        yield return new WaitForSeconds(source.clip.length);
        source.enabled=false;
    }
	
}

public class PEXGameplayAudioManagerEntry : AudioManagerEntry {
	private System.Random rand;
    private int nextReleaseIndex;
	private int nextZoomIndex;
    // Use this for initialization
    void Start()
    {
        rand = new System.Random();
	}

    public void PlayBunsenActivation()
    {
		AudioManager.PlayParallel("bunsen_on", "Sound");
    }

    public void PlaySceneSetupSound()
    {
        AudioManager.PlayParallel("scene_in", "Sound");
    }
}
