using DG.Tweening;
using UnityEngine;

public class Sequences : MonoBehaviour
{

    public Transform target;
	// Use this for initialization
	void Start () {
        Sequence mySequence = DOTween.Sequence();
        mySequence.Append(target.DOMoveY(2, 1));
        mySequence.Join(target.DORotate(new Vector3(0, 135, 0), 1));
        mySequence.Append(target.DOScaleY(.2f, 1));
        // This comes after the Append and Join calls so Duration() already covers both steps.
        // Inserted at 0, the X move spans the whole sequence.
        mySequence.Insert(0, target.DOMoveX(4,mySequence.Duration()).SetRelative());
        mySequence.SetLoops(4, LoopType.Yoyo);
	}
	
}
