using System;
using System.Collections;
using UnityEngine;

[Serializable]

public class HOGShake : MonoBehaviour{
	public float shakeTime = 0.3f;
	public float shakeAmount = 0.1f;
	private float shakeTimeLeft;
	public virtual IEnumerator StartShake()
	{
		// A shake already running is made longer, so the object still returns to where it began.
		if(shakeTimeLeft > 0)
		{
			shakeTimeLeft = shakeTime;
			yield break;
		}
		shakeTimeLeft = shakeTime;
		Vector3 startPosition = transform.position;
		while(shakeTimeLeft > 0)
		{
			transform.position = startPosition + new Vector3(UnityEngine.Random.Range(-shakeAmount, shakeAmount), UnityEngine.Random.Range(-shakeAmount, shakeAmount), 0f);
			shakeTimeLeft -= Time.deltaTime;
			yield return null;
		}
		transform.position = startPosition;
	}
}
