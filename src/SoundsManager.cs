/*
 * Mutes or unmutes the AudioSource on each direct child from the profile's flags, treating clips
 * longer than five seconds as music and shorter ones as sound effects.
 */
using UnityEngine;

public class SoundsManager : MonoBehaviour {

	// Use this for initialization
	void Start () {
		ToggleSounds();
	}
	
	public void ToggleSounds()
	{
		var soundState = BaseProfile.instance.soundEnabled;
		var musicState = BaseProfile.instance.musicEnabled;

		foreach (Transform ear in transform)
		{
			var audioSource = ear.GetComponent<AudioSource>();

			if(audioSource != null)
			{
				if(audioSource.clip.length > 5)
				{
					audioSource.mute = !musicState;
				}
				else
				{
					audioSource.mute = !soundState;
				}
			}
		}
		
	}
}
