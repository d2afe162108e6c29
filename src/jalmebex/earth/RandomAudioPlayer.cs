/*
 * Plays clips from a list one after another, each followed by a random silent gap. Start plays the
 * first clip immediately, and Update counts _playTime down to trigger the next. PlayNext avoids
 * repeating the previous clip and sends it to AudioManager: at a random horizontal offset around
 * audioTransform, at audioTransform itself, or with no position at all. If the list is empty,
 * nothing ever plays.
 */
using UnityEngine;
using System;

namespace jalmebex.earth
{
public class RandomAudioPlayer : MonoBehaviour
{
	public Transform audioTransform;
	public float minRadius = 0;
	public float maxRadius = 0;
	public float volume = 1;

	public AudioClip[] audioClips;
	public float minTimeBetweenSounds;
	private Vector3 offset = Vector3.zero;
	private Vector3 pos;
	public float maxTimeBetweenSounds;
	private int _totalClips;
	private int _prevClip;
	private float _playTime;

	Transform cam;

	public bool OnlyAboveWater;

	void Start()
	{
		cam = Camera.main.transform;
		_totalClips = audioClips.Length;
		if (_totalClips > 0)
		{
			_prevClip = -1;
			PlayNext();
		}
	}

	void PlayNext()
	{
		// check if player is above/below water
		bool canPlay = true;
		if (OnlyAboveWater)
		{
			if (cam.position.y < 0)
			{
				canPlay = false;
			}
		}
		// When the camera is below y = 0 and OnlyAboveWater is set, _playTime is not reloaded, so
		// it stays negative and PlayNext is retried every frame until the camera comes back up.
		if (canPlay)
		{
			AudioClip clip;
			if (_totalClips > 1)
			{
				// The roll is bumped past the previous index and wrapped. With 3 clips and a
				// previous index of 2, a roll of 2 becomes 3 and then 0, so no clip repeats back
				// to back.
				int clipIndex = UnityEngine.Random.Range(0, _totalClips);
				if (clipIndex == _prevClip)
				{
					clipIndex++;
				}
				if (clipIndex == _totalClips)
				{
					clipIndex = 0;
				}
				_prevClip = clipIndex;
				clip = audioClips[clipIndex];
			}
			else
			{
				clip = audioClips[0];
			}
			// With a 4-second clip and a gap range of 2–6, the next clip starts 6.5 to 10.5
			// seconds later.
			this._playTime = clip.length + 0.5f + UnityEngine.Random.Range(this.minTimeBetweenSounds, this.maxTimeBetweenSounds);
			if (this.audioTransform != null)
			{
				if (this.minRadius > 0)
				{
					// Each axis gets a size between minRadius and maxRadius and a random sign, so
					// the sound lands in a square ring around the transform at its height.
					float xOff = UnityEngine.Random.Range(minRadius, this.maxRadius);
					float zOff = UnityEngine.Random.Range(this.minRadius, this.maxRadius);
					if (UnityEngine.Random.Range(0, 2) == 1)
					{
						xOff *= -1;
					}
					if (UnityEngine.Random.Range(0, 2) == 1)
					{
						zOff *= -1;
					}
					this.offset.x = xOff;
					this.offset.z = zOff;
					this.pos = this.audioTransform.position + this.offset;
					AudioManager.Instance.PlayOneShot(pos, clip, true, volume);
				}
				else
				{
					// With a minRadius of 0, the overload taking the transform is used in place of
					// the fixed random position.
					AudioManager.Instance.PlayOneShot(this.audioTransform, clip, true, volume);
				}
			}
			else
			{
				AudioManager.Instance.PlayOneShot(clip, volume);
			}
		}
	}

	void Update()
	{
		if (this._totalClips > 0)
		{
			this._playTime -= Time.deltaTime;
			if (this._playTime < 0)
			{
				PlayNext();
			}
		}
	}
}
}
