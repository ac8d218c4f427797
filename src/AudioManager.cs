/*
 * Keeps one audio object alive across scene loads and plays sound effects chosen by enum value.
 * The first instance's Awake collects the AudioSource children of three containers into pools,
 * marks itself persistent, registers as Instance and starts the theme. Any later copy skips that
 * setup and destroys itself in Start. Sound does nothing while sound is off, and it plays a random
 * pooled source for collisions, explosions and car starts.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore;
using GameCore.Extensions;
using UnityEngine;

public class AudioManager : MonoBehaviour {
	public static AudioManager Instance;
	public List<AudioSource> explosions, collisions, carsStart;
	public GameObject explosionsContainer, collisionsContainer, carsStartContainer;
	public AudioSource theme, rampage, fanfar, plane;
	public AudioListener audioListener;

	public static bool SoundsOn
	{
		// A missing key reads as 5, so sound starts on. Any positive stored value counts as on.
		get => PlayerPrefs.GetInt("SoundsOn", 5) > 0;
		set
		{
			PlayerPrefs.SetInt("SoundsOn", value ? 5 : 0);
			AudioListener.pause = !value;
		}
	}

	private void Awake () {
		// Assigning the stored value to itself runs the setter, so AudioListener.pause matches the
		// saved flag at startup.
		SoundsOn = SoundsOn;
		if (Instance == null)
		{
			explosions = explosionsContainer.GetComponentsInChildren<AudioSource>().ToList();
			collisions = collisionsContainer.GetComponentsInChildren<AudioSource>().ToList();
			carsStart  = carsStartContainer.GetComponentsInChildren<AudioSource>().ToList();
			
			DontDestroyOnLoad(gameObject);
			Instance = this;
			
			theme.Play();
		}
	}

	void Start()
	{
		if (Instance == this)
		{
			
		} 
		else
		{
			// Start runs after every Awake in the scene. A copy that skipped setup in Awake, such
			// as one from a reloaded scene, removes itself here.
			Destroy(gameObject);
		}
	}
	
	public void Sound(Sounds sound)
	{
		if (!SoundsOn)
			return;
		switch (sound)
		{
			case Sounds.fanfar:
				fanfar.Play();
				break;
			case Sounds.plane:
				plane.Play();
				break;
			case Sounds.collision1:
				collisions.PickRandom().Play();
				break;
			case Sounds.explosion1:
				explosions.PickRandom().Play();
				break;
			case Sounds.carsStart:
				carsStart.PickRandom().Play();
				break;
			case Sounds.rampage:
				// An active rampage clip is left running and is not restarted.
				if (!rampage.isPlaying)
					rampage.Play();
				break;
		}
	}

	public void StopSound(Sounds sound)
	{
		switch (sound)
		{
			case Sounds.explosion1:
				break;
			case Sounds.rampage:
				rampage.Stop();
				break;
			case Sounds.plane:
				plane.Stop();
				break;
		}
	}

	public void StopAllSounds()
	{
		rampage.Stop();
		plane.Stop();
	}

	public enum Sounds
	{
		explosion1,
		collision1,
		rampage,
		carsStart,
		fanfar,
		plane
	}
}
