/*
 * Plays a named clip from a coroutine. With useTimeScale false it advances the clip by real
 * elapsed time each frame, independent of Time.timeScale, and calls onComplete once a non-looping
 * clip passes its length. With useTimeScale true it only starts normal playback and never calls
 * onComplete.
 */
using System.Collections;
using UnityEngine;

public static class AnimationExtensions {
	public static IEnumerator Play(this Animation animation, string clipName, bool useTimeScale, System.Action onComplete){

		if (!useTimeScale) {
			var _currentState = animation [clipName];
			var isPlaying = true;
			var _progressTime = 0f;
			var _timeAtLastFrame = 0f;
			var _timeAtCurrentFrame = 0f;
			float deltaTime = 0f;
			
			animation.Play(clipName);
			_timeAtLastFrame = Time.realtimeSinceStartup;
			while (isPlaying) {
				_timeAtCurrentFrame = Time.realtimeSinceStartup;
				deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
				
				_timeAtLastFrame = _timeAtCurrentFrame;
				_progressTime += deltaTime;
				
				// Setting normalizedTime and then sampling poses the clip directly; for example,
				// 0.5 s into a 2 s clip gives 0.25.
				_currentState.normalizedTime = _progressTime / _currentState.length;
				animation.Sample ();
				if (_progressTime > _currentState.length) {
					if (_currentState.wrapMode != WrapMode.Loop) {
						isPlaying = false;
					} else {
						_progressTime = 0.0f;
					}
				}
				yield return new WaitForEndOfFrame ();
			}

			yield return null;
			if (onComplete != null)
				onComplete ();
		} else {
			animation.Play(clipName);
		}
	}
}
