/*
 * Scales this object uniformly by maxScale times the alpha of the nearest CanvasGroup on itself or
 * a parent; alpha 0.5 with maxScale 2 gives scale 1.
 */
using UnityEngine;

public class UICanvasGroupScaler : MonoBehaviour {
	CanvasGroup m_canvasGroup;
	public float maxScale = 1.0f;
    
	void Start () {
		m_canvasGroup = GetComponentInParent<CanvasGroup>();
	}

	void LateUpdate () {
		float newScale = maxScale*m_canvasGroup.alpha;
		gameObject.transform.localScale = new Vector3(newScale, newScale, newScale);
	}
}
