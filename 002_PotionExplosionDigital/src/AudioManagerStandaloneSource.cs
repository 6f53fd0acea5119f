/*
 * Registers an audio source with the audio manager under a key on start, and deregisters that key
 * on destroy.
 */
using UnityEngine;

public class AudioManagerStandaloneSource : MonoBehaviour {

    public AudioSource source;
    public string sourceKey;

		void Start () {
			if(source == null)
			{
				source = GetComponent<AudioSource>();
			}
			
			// Only a null key falls back to the object's name; an empty string is kept.
			if(sourceKey == null)
				sourceKey = this.name;
			
			if(source != null)
			{
				AudioManager.Instance.RegisterStandaloneAudioSource(source, sourceKey);
			}
		}

    void OnDestroy()
    {
        if (sourceKey != null)
            AudioManager.Instance.DeregisterStandaloneAudioSource(sourceKey);
    }
}
