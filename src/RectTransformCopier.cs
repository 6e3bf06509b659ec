/*
 * Makes this RectTransform copy the anchors, anchored position and scale of the first active
 * transform in a list. When none is active, it returns to its own values captured in Awake.
 * Refresh runs in OnEnable and Start, and it can be called again whenever the candidates' active
 * states change.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class RectTransformCopier : MonoBehaviour
{
	public List<RectTransform> TransformsToCopy = new List<RectTransform>();

	private TransformData _originalData;

	private RectTransform _rectTransform
	{
		get { return GetComponent<RectTransform>(); }
	}

	void Awake()
	{
		_originalData = new TransformData(_rectTransform);
	}

	void OnEnable()
	{
		Refresh();
	}

	void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		TransformData source = _originalData;

		// Null entries are removed as they are met; decrementing index keeps the loop on the
		// element that moved into the removed slot.
		for (int index = 0; index < TransformsToCopy.Count; index++)
		{
			RectTransform candidate = TransformsToCopy[index];
			if (candidate == null)
			{
				TransformsToCopy.RemoveAt(index);
				index--;
				continue;
			}

			if (candidate.gameObject.activeInHierarchy)
			{
				source = new TransformData(candidate);
				break;
			}
		}

		source.Apply(_rectTransform);
	}

	private struct TransformData
	{
		public readonly Vector2 AnchorMin;
		public readonly Vector2 AnchorMax;
		public readonly Vector2 AnchoredPosition;
		public readonly Vector3 LocalScale;

		public TransformData(RectTransform target)
		{
			AnchorMin = target.anchorMin;
			AnchorMax = target.anchorMax;
			AnchoredPosition = target.anchoredPosition;
			LocalScale = target.localScale;
		}

		public void Apply(RectTransform target)
		{
			target.anchorMin = AnchorMin;
			target.anchorMax = AnchorMax;
			target.anchoredPosition = AnchoredPosition;
			target.localScale = LocalScale;
		}
	}
}
