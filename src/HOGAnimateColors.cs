/*
 * Cycles the SpriteRenderer's colour through colorList while isPaused is false. Each time
 * timeCount reaches changeTime, timeCount resets to zero and the next colour is painted.
 */
using System;
using UnityEngine;

[Serializable]

public class HOGAnimateColors : MonoBehaviour{
	public Color[] colorList;
	public float changeTime = 0.1f;
	//Seconds each colour shows.
	public bool isPaused = true;
	private float timeCount;
	private int colorIndex;
	public virtual void Update()
	{
		if(!isPaused)
		{
			timeCount += Time.deltaTime;
			if(timeCount >= changeTime)
			{
				timeCount = 0;
				colorIndex = (colorIndex + 1) % colorList.Length;
				((SpriteRenderer)GetComponent(typeof(SpriteRenderer))).color = colorList[colorIndex];
			}
		}
	}
}
