using System;
using System.Collections;
using UnityEngine;

[Serializable]

public class HOGhiddenObject : MonoBehaviour{
	public string objectName = "KEY";
	//Name in the objective text, e.g. FIND A KEY.
	public string nameArticle = "A";
	public string namePlural = "KEYS";
	//Plural name in the objective text, e.g. FIND 2 KEYS.
	public bool isHidden;
	//true=a hidden copy the player must find.
	public float animationDelay;
	//Seconds before the looping animation starts.
	public Vector3 iconRotation;
	//Rotation of the object when shown as an icon on the top bar.
	public AnimationClip introAnimation;
	public AnimationClip iconAnimation;
	//Played on the icon when its hidden copy is found.
	public AnimationClip hintAnimation;
	public virtual IEnumerator Start()
	{
		yield return new WaitForSeconds(animationDelay);
		((Animation)GetComponent(typeof(Animation))).Play();
	}

	public virtual void SetIconRotation()
	{
		transform.eulerAngles = iconRotation;
	}

	public virtual void ObjectIntro()
	{
		((Animation)GetComponent(typeof(Animation))).Play(introAnimation.name);
	}

	public virtual void ObjectIcon()
	{
		((Animation)GetComponent(typeof(Animation))).Play(iconAnimation.name);
	}

	public virtual void ObjectHint()
	{
		((Animation)GetComponent(typeof(Animation))).Play(hintAnimation.name);
	}

	public virtual void OnMouseDown()
	{
		HOGGameController gameController = (HOGGameController)GameObject.Find("GameController").GetComponent(typeof(HOGGameController));
		// A hidden copy counts once, and only while the clock runs.
		if(isHidden && !gameController.isPaused)
		{
			isHidden = false;
			gameController.StartCoroutine(gameController.UpdateFoundObjects());
			Destroy(gameObject);
		}
	}
}
