/*
 * Scrolls a row of card layout elements sideways with a DOTween anchor tween until a chosen card
 * sits at the container's origin. Initialize must run first. It caches the RectTransform and
 * gathers the active LayoutElement children. It then either jumps straight to the start card or
 * places the row at the last card so the row sweeps back. LateUpdate waits out InitialDelay,
 * measures DistanceToTarget and starts the tween once.
 */
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

namespace Branevia.HorizonChase.NewUI.Utilities
{
  public class UIEnduranceList : MonoBehaviour
  {
    public float SmoothTime = 0.1f;
    public float MaxSpeed = 100f;
    public Ease TweenCurve = Ease.OutExpo;
    public float InitialDelay;

    private RectTransform _rectTransform;

    private float _elapsedTime;
    private float _tweenTime = 1f;

    private readonly List<LayoutElement> _allCards = new List<LayoutElement>();

    private int _targetIndex;

    private Tweener _tween;

    /// <summary>
    /// Gives the distance in anchored units from the current x to the target card's x. During a
    /// sweep it is seeded with 9999, so it reads as far until LateUpdate first measures it.
    /// </summary>
    public float DistanceToTarget { get; private set; }

    public void Initialize(int startIndex, bool doRacesSweep, float tweenTime)
    {
      _rectTransform = GetComponent<RectTransform>();
      _elapsedTime = 0f;
      _tweenTime = tweenTime;

      if (_tween != null)
      {
        _tween.Kill();
        _tween = null;
      }

      _allCards.Clear();
      GetComponentsInChildren(false, _allCards);

      if (doRacesSweep)
      {
        _rectTransform.anchoredPosition = GetPositionForIndex(_allCards.Count - 1);
        DistanceToTarget = 9999f;
      }
      else
      {
        // Pushes elapsed time past any InitialDelay, so the first LateUpdate acts at once.
        _elapsedTime = 999f;
        DistanceToTarget = 0f;
      }

      SetPosition(startIndex, !doRacesSweep);
    }

    private Vector2 GetPositionForIndex(int index)
    {
      Vector2 position = _rectTransform.anchoredPosition;
      // Negating the card's local x shifts the container so that card lands on its origin, and y
      // is kept. A card at x = 600 moves the container to x = -600.
      position.x = -1f * _allCards[index].transform.localPosition.x;
      return position;
    }

    private void SetPosition(int index, bool instant)
    {
      _targetIndex = index;

      if (instant)
      {
        _rectTransform.anchoredPosition = GetPositionForIndex(index);
      }
    }

    private void LateUpdate()
    {
      _elapsedTime += Time.deltaTime;
      if (!(_elapsedTime > InitialDelay))
      {
        return;
      }

      Vector2 pos = GetPositionForIndex(_targetIndex);
      DistanceToTarget = Mathf.Abs(pos.x - _rectTransform.anchoredPosition.x);

      if (_tween == null)
      {
        // The tween is created once. Only the next Initialize kills it and lets a new one start.
        _tween = _rectTransform.DOAnchorPos(pos, _tweenTime).SetEase(TweenCurve);
      }
    }
  }
}
