/*
 * Shows a path by setting its animator's isVisible bool whenever either endpoint's animator has
 * highlighted set. The animators under both roots are looked up lazily. Until both are found, each
 * frame retries the lookup and leaves visibility untouched.
 */
using UnityEngine;

public class UIWorldArrowsTemp : MonoBehaviour
{
  private Animator pathAnimator;
  public GameObject rootOrigin;
  public GameObject rootDestination;
  private Animator rootOriginAnimator;
  private Animator rootDestinationAnimator;
  private bool highlightedOrigin;
  private bool highlightedDestination;

  private void Start()
  {
    pathAnimator = GetComponent<Animator>();
  }

  private void Update()
  {
    if (rootOriginAnimator == null || rootDestinationAnimator == null)
    {
      rootOriginAnimator = rootOrigin.GetComponentInChildren<Animator>();
      rootDestinationAnimator = rootDestination.GetComponentInChildren<Animator>();
    }
    else
    {
      highlightedOrigin = rootOriginAnimator.GetBool("highlighted");
      highlightedDestination = rootDestinationAnimator.GetBool("highlighted");

      if (highlightedOrigin || highlightedDestination)
      {
        pathAnimator.SetBool("isVisible", true);
      }
      else
      {
        pathAnimator.SetBool("isVisible", false);
      }
    }
  }
}
