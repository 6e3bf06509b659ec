/*
 * Sets an Animator's isVisible bool each frame from the visibility of the nearest dispatcher on
 * this object or a parent. OnEnable looks up each reference only while it is still unset.
 */
using UnityEngine;

public class UICityPointListener : MonoBehaviour {
    private UICityPointDispatcher m_pointDispatcher;
    private UIRookieCityPointDispatcher m_rookiePointDispatcher;

    private Animator m_animator;


    // Use this for initialization
    void OnEnable () 
    {
        if (m_pointDispatcher == null)
        {
            m_pointDispatcher = GetComponentInParent<UICityPointDispatcher>();
        }
        
        if(m_rookiePointDispatcher == null)
        {
            m_rookiePointDispatcher = GetComponentInParent<UIRookieCityPointDispatcher>();
        }
       
       if(m_animator == null)
       {
			m_animator = GetComponent<Animator>();
       }
    }
    
    // Update is called once per frame
    void Update () 
    {
        // The UICityPointDispatcher takes precedence over the rookie one. Visibility below 0.95
        // hides the point, so 0.94 sets false and 0.95 sets true. With neither dispatcher found,
        // the Animator is left unchanged.
        if(m_pointDispatcher)
        {
            if(m_pointDispatcher.visibility < 0.95)
            {
                m_animator.SetBool("isVisible", false);
            }
            else
            {
                m_animator.SetBool("isVisible", true);
            }
        } else if (m_rookiePointDispatcher)
        {
            if(m_rookiePointDispatcher.visibility < 0.95)
            {
                m_animator.SetBool("isVisible", false);
            }
            else
            {
                m_animator.SetBool("isVisible", true);
            }
        }
    }
}
