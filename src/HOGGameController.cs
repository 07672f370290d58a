/*
 * Builds and runs a timed hidden-object round: it fills the area between four edge transforms with
 * a grid of random decoy prefabs, then scatters a few clickable copies of one chosen prefab.
 * Update counts the clock down and fires hints while isPaused is false. Finds arrive through
 * UpdateFoundObjects, which removes icons and starts Win after the last one. Win then builds a
 * smaller-gap round or, once pointsW reaches totPoints, starts GameOver, which UpdateTimer also
 * starts when time runs out. Every spawned object is parented to edgeTop, where ClearObjects and
 * ShowHint look for it.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]

public class HOGGameController : MonoBehaviour{
	/// <summary>
	/// Prefabs to spawn; CreateLevel casts each one's HOGhiddenObject component. It needs at least
	/// two entries, since a decoy drawn at the hidden index is moved to a neighbouring index.
	/// </summary>
	public Transform[] objectList;
	/// <summary>
	/// Chosen once per round; decoys never use this index, and ShowHint finds the copies by this
	/// prefab's name.
	/// </summary>
	private int hiddenObjectIndex;
	/// <summary>
	/// The four edges bound the play area: left and bottom are the grid origin, and edgeTop is also
	/// the parent of every spawned object.
	/// </summary>
	public Transform edgeTop;
	public Transform edgeBottom;
	public Transform edgeLeft;
	public Transform edgeRight;
	/// <summary>
	/// Both the grid step and the scale factor applied to each spawned object, so shrinking it
	/// packs in more, smaller objects.
	/// </summary>
	public float objectGap = 1f;
	//Distance between environment objects.
	public float gapChange = 0.05f;
	//When a round is cleared, how much gap is reduced.
	public float gapMinimum = 0.2f;
	//The smallest gap between objects allowed - prevents the gap from being created with objects too small for the screen.
	private float gapMargin;
	/// <summary>
	/// Width and height are set once in Start; the Current fields are the cursors of CreateLevel's
	/// grid loops.
	/// </summary>
	internal float areaWidth;
	internal float areaWidthCurrent;
	internal float areaHeight;
	internal float areaHeightCurrent;
	public float objectClickRadius = 1f;
	/// <summary>
	/// A float drawn in this range is rounded; with 1 to 3, about a quarter of rounds get 1, half
	/// get 2 and a quarter get 3.
	/// </summary>
	public Vector2 hiddenObjectsRange = new Vector2(1f, 3f);
	/// <summary>
	/// Update compares these two so Escape works only while copies remain.
	/// </summary>
	internal int numberOfHiddenObjects = 1;
	internal int foundObjects;
	public bool showIconsOnTop;
	//true=icons of the objects to find appear on the top bar.  false=a text objective appears on the top bar.
	public float iconsGap = 1.5f;
	//Distance between icons when shown on the top.
	public Transform topBar;
	//Top Area.
	public Transform scoreBar;
	//Score bar for end of level.
	private int roundScore;
	/// <summary>
	/// Grows in Win by timeBonus times the rounded seconds left.
	/// </summary>
	private int totalScore;
	public Transform optionsScreen;
	//Game options screen shown when paused.
	public Transform timeUpScreen;
	public Transform gameOverScreen;
	public float timeLeft = 30f;
	//Seconds to begin game.
	public float timeChange = 5f;
	//Bonus seconds added when completing a round.
	public float timeLoss = 1f;
	//Seconds lost by penalty.
	public float hintTime = 5f;
	//Seconds before displaying hint.
	private float hintTimeCount;
	public int timeBonus = 100;
	//Bonus score given per second left after completing a round.
	public int timeBonusChange = 100;
	/// <summary>
	/// Win shows one entry picked at random.
	/// </summary>
	public string[] victoryMessage;
	/// <summary>
	/// Seconds Win waits between clearing the board and building the next round.
	/// </summary>
	public float nextRoundDelay = 4f;
	public AudioClip audioFind;
	//Sound when object is clicked.
	public AudioClip audioError;
	public AudioClip audioWin;
	public AudioClip audioTimeup;
	public AudioClip audioHint;
	/// <summary>
	/// Ranges for the random velocity and spin ClearObjects gives falling objects.
	/// </summary>
	public Vector2 objectFallSpeedX = new Vector2(-2f, 2f);
	public Vector2 objectFallSpeedY = new Vector2(3f, 6f);
	public Vector2 objectRotateSpeed = new Vector2(-5f, 5f);
	public AnimationClip screenIntroAnimation;
	public AnimationClip screenOutroAnimation;
	/// <summary>
	/// Starts true and Start never clears it, so the clock and hints stay still until StartTimer is
	/// called.
	/// </summary>
	public bool isPaused = true;
	private int index;
	/// <summary>
	/// Rounds won so far, compared with the target totPoints that SetW sets.
	/// </summary>
	public int pointsW;
	public int totPoints;
	public virtual void Start()
	{
		if(timeUpScreen)
		{
			timeUpScreen.gameObject.SetActive(false);
		}
		if(optionsScreen)
		{
			optionsScreen.gameObject.SetActive(false);
		}
		if(gameOverScreen)
		{
			gameOverScreen.gameObject.SetActive(false);
		}
		if(scoreBar)
		{
			scoreBar.gameObject.SetActive(false);
		}
		// Area size must be measured before CreateLevel, which reads it; Vector3.Distance is
		// straight-line, so off-axis edges change the result.
		areaWidth = Vector3.Distance(edgeLeft.position, edgeRight.position);
		areaHeight = Vector3.Distance(edgeTop.position, edgeBottom.position);
		if(!showIconsOnTop)
		{
			topBar.Find("Base/GlassIcon").gameObject.SetActive(false);
		}
		CreateLevel();
		// With PlayerPrefs "mg_mode" at 1, "nails_mgDone" is already written when the game starts.
		if(PlayerPrefs.GetInt("mg_mode") == 1)
		{
			PlayerPrefs.SetInt("nails_mgDone", 1);
		}
	}

	public virtual void Update()
	{
		if((bool)topBar && !isPaused)
		{
			timeLeft -= Time.deltaTime;
			UpdateTimer();
			// The counter resets when the hint fires and on every find, so with hintTime 5 a hint
			// plays about every 5 seconds without a find.
			if(hintTimeCount >= hintTime)
			{
				hintTimeCount = 0;
				ShowHint();
			}
			else
			{
				hintTimeCount += Time.deltaTime;
			}
		}
		// Blocked once every copy is counted, which covers the win sequence and time-up.
		if(Input.GetKeyDown(KeyCode.Escape) && numberOfHiddenObjects - foundObjects > 0)
		{
			StartCoroutine(ToggleOptions());
		}
	}

	public virtual void CreateLevel()
	{
		Transform spawnedObject = null;
		// All four edges are required, because positions come from them.
		if((bool)edgeLeft && (bool)edgeTop && (bool)edgeRight && (bool)edgeBottom)
		{
			hintTimeCount = 0;
			foundObjects = 0;
			numberOfHiddenObjects = (int)Mathf.Round(UnityEngine.Random.Range(hiddenObjectsRange.x, hiddenObjectsRange.y));
			hiddenObjectIndex = (int)Mathf.Floor(UnityEngine.Random.value * objectList.Length);
			// Centres the columns: width 10 and gap 3 give floor(10/3)*3 = 9, leaving 1, so the
			// margin is 0.5.
			gapMargin = (areaWidth - Mathf.Floor(areaWidth / objectGap) * objectGap) / 2f;
			areaHeightCurrent = 0f;
			// Rows run bottom-up while the cursor is at most the height: height 4 and gap 1 give
			// rows at 0 through 4, five rows.
			while(areaHeightCurrent <= areaHeight)
			{
				areaWidthCurrent = gapMargin;
				while(areaWidthCurrent <= areaWidth)
				{
					int objectIndex = (int)Mathf.Floor(UnityEngine.Random.value * objectList.Length);
					// A decoy may never be the hidden prefab: index 3 drawn when 3 is hidden
					// becomes 2, and 0 becomes 1.
					if(objectIndex == hiddenObjectIndex)
					{
						if(objectIndex != 0)
						{
							objectIndex--;
						}
						else
						{
							objectIndex++;
						}
					}
					spawnedObject = (Transform)Instantiate(objectList[objectIndex], new Vector3(edgeLeft.position.x + areaWidthCurrent, edgeBottom.position.y + areaHeightCurrent, 0f), Quaternion.identity);
					spawnedObject.localScale = spawnedObject.localScale * objectGap;
					//Sets the Scale for all objects to Object Gap multiplied by Object size.
					Vector3 angles = spawnedObject.eulerAngles;
					angles.z = UnityEngine.Random.Range(0, 360);
					spawnedObject.eulerAngles = angles;
					//Set angle of object.
					spawnedObject.parent = edgeTop;
					((HOGhiddenObject)spawnedObject.GetComponent(typeof(HOGhiddenObject))).animationDelay = UnityEngine.Random.Range(0f, 0.1f);
					//Add some random delay to a looping animation in the hidden object.
					areaWidthCurrent += objectGap;
				}
				areaHeightCurrent += objectGap;
			}
			// Hidden copies go anywhere in the area at random, so they can sit over decoys.
			index = 0;
			while(index < numberOfHiddenObjects)
			{
				spawnedObject = (Transform)Instantiate(objectList[hiddenObjectIndex], new Vector3(UnityEngine.Random.Range(edgeLeft.position.x, edgeRight.position.x), UnityEngine.Random.Range(edgeBottom.position.y, edgeTop.position.y), 0f), Quaternion.identity);
				spawnedObject.localScale = spawnedObject.localScale * objectGap;
				Vector3 angles = spawnedObject.eulerAngles;
				angles.z = UnityEngine.Random.Range(0, 360);
				spawnedObject.eulerAngles = angles;
				spawnedObject.parent = edgeTop;
				((HOGhiddenObject)spawnedObject.GetComponent(typeof(HOGhiddenObject))).animationDelay = UnityEngine.Random.Range(0f, 0.1f);
				// Only hidden copies get a collider, sized by objectClickRadius, and are flagged
				// isHidden.
				spawnedObject.gameObject.AddComponent(typeof(CircleCollider2D));
				((CircleCollider2D)spawnedObject.GetComponent(typeof(CircleCollider2D))).radius = objectClickRadius;
				((HOGhiddenObject)spawnedObject.GetComponent(typeof(HOGhiddenObject))).isHidden = true;
				// Moves the copy one unit toward negative z, off the decoys' z 0 plane.
				Vector3 position = spawnedObject.position;
				position.z = position.z - 1f;
				spawnedObject.position = position;
				// Each icon starts at the GlassIcon spot and is shifted right by index times
				// iconsGap: index 2 with gap 1.5 sits 3 units along.
				if(showIconsOnTop)
				{
					//Create Icons of hidden objects.
					Transform icon = (Transform)Instantiate(objectList[hiddenObjectIndex], new Vector3(UnityEngine.Random.Range(edgeLeft.position.x, edgeRight.position.x), UnityEngine.Random.Range(edgeBottom.position.y, edgeTop.position.y), 0f), Quaternion.identity);
					icon.parent = topBar;
					icon.position = topBar.Find("Base/GlassIcon").position;
					Vector3 iconPosition = icon.position;
					iconPosition.x = iconPosition.x + index * iconsGap;
					icon.position = iconPosition;
					iconPosition = icon.position;
					iconPosition.z = iconPosition.z + 0.5f;
					icon.position = iconPosition;
					icon.SendMessage("SetIconRotation");
					icon.SendMessage("ObjectIntro");
					// Icon names end in their index, and UpdateFoundObjects removes them from the
					// highest index down, the first find taking HiddenIcon(numberOfHiddenObjects - 1).
					icon.name = "HiddenIcon" + index;
				}
				index++;
			}
			// With text, spawnedObject is the last hidden copy placed, so its names fill the
			// objective: three copies give "FIND 3 " plus namePlural.
			if(showIconsOnTop)
			{
				((TextMesh)topBar.Find("Base/FindObjectText").GetComponent(typeof(TextMesh))).text = ((TextMesh)topBar.Find("Base/FindObjectText/Shadow").GetComponent(typeof(TextMesh))).text = string.Empty;
			}
			else if(numberOfHiddenObjects > 1)
			{
				((TextMesh)topBar.Find("Base/FindObjectText").GetComponent(typeof(TextMesh))).text = ((TextMesh)topBar.Find("Base/FindObjectText/Shadow").GetComponent(typeof(TextMesh))).text = "FIND " + numberOfHiddenObjects + " " + ((HOGhiddenObject)spawnedObject.GetComponent(typeof(HOGhiddenObject))).namePlural;
			}
			else
			{
				((TextMesh)topBar.Find("Base/FindObjectText").GetComponent(typeof(TextMesh))).text = ((TextMesh)topBar.Find("Base/FindObjectText/Shadow").GetComponent(typeof(TextMesh))).text = "FIND " + ((HOGhiddenObject)spawnedObject.GetComponent(typeof(HOGhiddenObject))).nameArticle + " " + ((HOGhiddenObject)spawnedObject.GetComponent(typeof(HOGhiddenObject))).objectName;
			}
		}
		else
		{
			Debug.LogWarning("You must assign the Top/Bottom/Left/Right edges in the inspector");
		}
	}

	public virtual IEnumerator UpdateFoundObjects()
	{
		// The find is counted before the wait below, so a second find within that 0.1 seconds
		// targets the next icon; icons go from the highest index down, so this one is the total less the count.
		int found = ++foundObjects;
		// The name is looked up again after the wait, so ObjectIcon can play for 0.1 seconds
		// before the icon is destroyed.
		if(showIconsOnTop && (bool)topBar.Find("HiddenIcon" + (numberOfHiddenObjects - found)))
		{
			topBar.Find("HiddenIcon" + (numberOfHiddenObjects - found)).SendMessage("ObjectIcon");
			yield return new WaitForSeconds(0.1f);
			Destroy(topBar.Find("HiddenIcon" + (numberOfHiddenObjects - found)).gameObject);
		}
		// These keys are written on every find, not only when the round is won.
		if(PlayerPrefs.GetInt("mg_mode") == 1)
		{
			PlayerPrefs.SetInt("nails_mgDone", 1);
		}
		PlayerPrefs.SetInt("nails_mgSucess", 1);
		hintTimeCount = 0;
		if(found < numberOfHiddenObjects)
		{
			if((bool)GetComponent<AudioSource>())
			{
				GetComponent<AudioSource>().PlayOneShot(audioFind);
			}
		}
		// A count at or over the total plays the win sound and starts Win.
		if(found >= numberOfHiddenObjects)
		{
			if((bool)GetComponent<AudioSource>())
			{
				GetComponent<AudioSource>().PlayOneShot(audioWin);
			}
			StartCoroutine(Win());
		}
	}

	/// <summary>
	/// Sets how many rounds must be won; with totPoints 3, wins one and two build new rounds and
	/// the third ends with "You won!".
	/// </summary>
	public virtual void SetW(int newW)
	{
		totPoints = newW;
	}

	public virtual IEnumerator Win()
	{
		// Pausing first stops the countdown and hints during the win sequence.
		PauseTimer();
		scoreBar.gameObject.SetActive(true);
		scoreBar.GetComponent<Animation>().Play(screenIntroAnimation.name);
		if((bool)topBar)
		{
			if(victoryMessage.Length > 0)
			{
				((TextMesh)topBar.Find("Base/FindObjectText").GetComponent(typeof(TextMesh))).text = ((TextMesh)topBar.Find("Base/FindObjectText/Shadow").GetComponent(typeof(TextMesh))).text = string.Empty;
			}
			((TextMesh)topBar.Find("Base/TimerText").GetComponent(typeof(TextMesh))).text = ((TextMesh)topBar.Find("Base/TimerText").Find("Shadow").GetComponent(typeof(TextMesh))).text = timeLeft.ToString("00") + " +" + timeChange;
		}
		if((bool)scoreBar)
		{
			((TextMesh)scoreBar.Find("Base/RoundScore").GetComponent(typeof(TextMesh))).text = ((TextMesh)scoreBar.Find("Base/RoundScore").Find("Shadow").GetComponent(typeof(TextMesh))).text = string.Empty;
			// With timeBonus 100 and 12.4 seconds left, rounding adds 1200; timeBonus then rises
			// by timeBonusChange for the next win.
			totalScore = (int)(totalScore + timeBonus * Mathf.Round(timeLeft));
			((TextMesh)scoreBar.Find("Base/TotalScore").GetComponent(typeof(TextMesh))).text = ((TextMesh)scoreBar.Find("Base/TotalScore").Find("Shadow").GetComponent(typeof(TextMesh))).text = victoryMessage[(int)Mathf.Floor(UnityEngine.Random.Range(0, victoryMessage.Length))];
			timeBonus += timeBonusChange;
			if(PlayerPrefs.GetInt("mg_mode") == 1)
			{
				PlayerPrefs.SetInt("nails_mgDone", 1);
			}
			PlayerPrefs.SetInt("nails_mgSucess", 1);
		}
		pointsW++;
		// Clearing comes before the wait, so the objects fall during the delay.
		ClearObjects();
		yield return new WaitForSeconds(nextRoundDelay);
		// Bonus seconds are added only after the delay, while the clock is still paused.
		timeLeft += timeChange;
		UpdateTimer();
		scoreBar.GetComponent<Animation>().Play(screenOutroAnimation.name);
		// From 1 with change 0.05 and minimum 0.2, the gap reaches its floor after about 16 wins.
		objectGap -= gapChange;
		if(objectGap < gapMinimum)
		{
			objectGap = gapMinimum;
		}
		if(pointsW < totPoints)
		{
			CreateLevel();
			StartTimer();
		}
		else
		{
			StartCoroutine(GameOver(0.7f));
		}
	}

	/// <summary>
	/// Each child of edgeTop gets a Rigidbody2D with random velocity and spin and is destroyed
	/// after 3 seconds; icons under topBar are untouched.
	/// </summary>
	public virtual void ClearObjects()
	{
		foreach(Transform child in edgeTop)
		{
			child.gameObject.AddComponent(typeof(Rigidbody2D));
			Vector2 velocity = child.GetComponent<Rigidbody2D>().velocity;
			velocity.x = UnityEngine.Random.Range(objectFallSpeedX.x, objectFallSpeedX.y);
			velocity.y = UnityEngine.Random.Range(objectFallSpeedY.x, objectFallSpeedY.y);
			child.GetComponent<Rigidbody2D>().velocity = velocity;
			child.GetComponent<Rigidbody2D>().angularVelocity = UnityEngine.Random.Range(objectRotateSpeed.x, objectRotateSpeed.y);
			Destroy(child.gameObject, 3f);
		}
	}

	public virtual void UpdateTimer()
	{
		((TextMesh)topBar.Find("Base/TimerText").GetComponent(typeof(TextMesh))).text = ((TextMesh)topBar.Find("Base/TimerText").Find("Shadow").GetComponent(typeof(TextMesh))).text = timeLeft.ToString("00");
		// The clock colour animation runs only in the last five seconds; otherwise it is reset to
		// its first colour and paused.
		if(timeLeft > 0 && timeLeft <= 5)
		{
			((HOGAnimateColors)topBar.Find("Base/TimerClock").GetComponent(typeof(HOGAnimateColors))).isPaused = false;
		}
		else
		{
			((SpriteRenderer)topBar.Find("Base/TimerClock").GetComponent(typeof(SpriteRenderer))).color = ((HOGAnimateColors)topBar.Find("Base/TimerClock").GetComponent(typeof(HOGAnimateColors))).colorList[0];
			((HOGAnimateColors)topBar.Find("Base/TimerClock").GetComponent(typeof(HOGAnimateColors))).isPaused = true;
		}
		// Runs once, since the timer is paused here and Update no longer calls this method.
		if(timeLeft <= 0)
		{
			if((bool)timeUpScreen)
			{
				timeUpScreen.gameObject.SetActive(true);
			}
			ClearObjects();
			PauseTimer();
			// Clamped so the display reads 00 rather than a negative count.
			timeLeft = 0;
			((TextMesh)topBar.Find("Base/TimerText").GetComponent(typeof(TextMesh))).text = ((TextMesh)topBar.Find("Base/TimerText").Find("Shadow").GetComponent(typeof(TextMesh))).text = timeLeft.ToString("00");
			if((bool)GetComponent<AudioSource>())
			{
				GetComponent<AudioSource>().PlayOneShot(audioTimeup);
			}
			// Leftover icons are removed and, with icons or text, foundObjects is raised to the total
			// so the Escape check in Update no longer opens options.
			while(foundObjects < numberOfHiddenObjects)
			{
				// With 3 copies and 1 found, this removes HiddenIcon1 and then HiddenIcon0.
				if((bool)topBar.Find("HiddenIcon" + (numberOfHiddenObjects - foundObjects - 1)))
				{
					Destroy(topBar.Find("HiddenIcon" + (numberOfHiddenObjects - foundObjects - 1)).gameObject);
				}
				foundObjects++;
			}
			StartCoroutine(GameOver(2));
		}
	}

	public virtual void PauseTimer()
	{
		isPaused = true;
	}

	public virtual void StartTimer()
	{
		isPaused = false;
	}

	/// <summary>
	/// A change that brings the time to zero or below runs the time-up path at once.
	/// </summary>
	public virtual void ChangeTimer(float changeValue)
	{
		timeLeft += changeValue;
		UpdateTimer();
	}

	/// <summary>
	/// Costs timeLoss seconds, which can end the game, then sends StartShake to this object.
	/// </summary>
	public virtual void Error()
	{
		ChangeTimer(-timeLoss);
		if((bool)GetComponent<AudioSource>())
		{
			GetComponent<AudioSource>().PlayOneShot(audioError);
		}
		transform.SendMessage("StartShake");
	}

	public virtual void OnMouseDown()
	{
		// A click on the play area that hits no hidden copy is an error, only while the clock runs.
		if(!isPaused)
		{
			Error();
		}
	}

	/// <summary>
	/// Instantiate names copies with a "(Clone)" suffix; Transform.Find returns one match, so only
	/// one copy gets the hint.
	/// </summary>
	public virtual void ShowHint()
	{
		if((bool)audioHint)
		{
			if((bool)GetComponent<AudioSource>())
			{
				GetComponent<AudioSource>().PlayOneShot(audioHint);
			}
			else
			{
				Debug.LogWarning("You must add an AudioSource component to this object in order to play sounds");
			}
		}
		if((bool)edgeTop.Find(objectList[hiddenObjectIndex].name + "(Clone)"))
		{
			edgeTop.Find(objectList[hiddenObjectIndex].name + "(Clone)").SendMessage("ObjectHint");
		}
	}

	/// <summary>
	/// Each call flips the pause. The screen is moved to x and y 0 with its z kept, and on closing
	/// it is hidden only after the outro finishes.
	/// </summary>
	public virtual IEnumerator ToggleOptions()
	{
		isPaused = !isPaused;
		if((bool)optionsScreen)
		{
			Vector3 position = optionsScreen.position;
			position.y = 0f;
			position.x = 0f;
			optionsScreen.position = position;
			if(isPaused)
			{
				optionsScreen.gameObject.SetActive(true);
				optionsScreen.GetComponent<Animation>().Play(screenIntroAnimation.name);
			}
			else
			{
				optionsScreen.GetComponent<Animation>().Play(screenOutroAnimation.name);
				yield return new WaitForSeconds(screenOutroAnimation.length);
				optionsScreen.gameObject.SetActive(false);
			}
		}
		else
		{
			Debug.LogWarning("You must assign a game options screen in the component");
		}
	}

	/// <summary>
	/// Pauses, plays the top bar outro, and shows the result after the delay, two seconds from
	/// time-up and 0.7 from the final win.
	/// </summary>
	public virtual IEnumerator GameOver(float delay)
	{
		PauseTimer();
		if((bool)topBar)
		{
			topBar.GetComponent<Animation>().Play(screenOutroAnimation.name);
		}
		yield return new WaitForSeconds(delay);
		// Clearing all the rounds set with SetW counts as a win; below that the loss message is shown.
		if((bool)gameOverScreen && pointsW < totPoints)
		{
			gameOverScreen.gameObject.SetActive(true);
			((TextMesh)gameOverScreen.Find("Base/TotalScore").GetComponent(typeof(TextMesh))).text = ((TextMesh)gameOverScreen.Find("Base/TotalScore/Shadow").GetComponent(typeof(TextMesh))).text = "You lost!";
		}
		else if((bool)gameOverScreen)
		{
			gameOverScreen.gameObject.SetActive(true);
			((TextMesh)gameOverScreen.Find("Base/TotalScore").GetComponent(typeof(TextMesh))).text = ((TextMesh)gameOverScreen.Find("Base/TotalScore/Shadow").GetComponent(typeof(TextMesh))).text = "You won!";
		}
		if(PlayerPrefs.GetInt("mg_mode") == 1)
		{
			PlayerPrefs.SetInt("nails_mgDone", 1);
		}
	}
}
