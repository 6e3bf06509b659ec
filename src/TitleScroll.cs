/*
 * Moves this object left at speed units per second, using smoothDeltaTime, until it has travelled
 * maxDistance from its starting x. It then jumps back to the start and repeats, and disabling it
 * also returns it to the start. With x starting at 0 and maxDistance 100, it moves until x is -100
 * or less, then resets to 0.
 */
using UnityEngine;
public class TitleScroll : MonoBehaviour {
	
	public float speed = 1f;	
	public float maxDistance = 100f;
	private float origDistance;
	private float compDistance;
	private float newPos;

	// Use this for initialization
	void Start () {
		compDistance =  gameObject.transform.localPosition.x - maxDistance;		
		origDistance = gameObject.transform.localPosition.x;

	}
	
	// Update is called once per frame
	void Update () {
	
		if(gameObject.transform.localPosition.x > compDistance)
		{
			newPos = gameObject.transform.localPosition.x - (speed * Time.smoothDeltaTime); 
			Vector3 newLocalPos = new Vector3(newPos, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
			gameObject.transform.localPosition = newLocalPos;
		}
		else
		{
			Vector3 restartPos = new Vector3(origDistance, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
			gameObject.transform.localPosition = restartPos;
		}
	}
	void OnDisable()
	{
		Vector3 restartPos = new Vector3(origDistance, gameObject.transform.localPosition.y, gameObject.transform.localPosition.z);
		gameObject.transform.localPosition = restartPos;
	}
}
