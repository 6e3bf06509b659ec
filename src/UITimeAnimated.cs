/*
 * Adds speed × 0.6 per real second to _ScrollTime on the image's material, and unscaled time keeps
 * it moving while paused. Speed 1 gives 6 after ten seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITimeAnimated : MonoBehaviour
{
  private Image m_image;

  public float speed;
  private float speedsum;

  private void Start()
  {
    m_image = GetComponent<Image>();
  }

  private void Update()
  {
    speedsum += speed * 0.6f * Time.unscaledDeltaTime;

    m_image.material.SetFloat("_ScrollTime", speedsum);
  }
}
