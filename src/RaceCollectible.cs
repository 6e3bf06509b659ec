/*
 * Base behaviour for pickups on a moving track prop. When the PropAutoMover on the same object
 * activates the prop, the pickup becomes Available; Collect swaps the mesh for the particle
 * effect, disables the collider, runs the subclass's OnCollect, flags the mover when collect-once,
 * and hides everything after m_secondsBeforeDisappearing. Awake dereferences the PropAutoMover, so
 * one must be present.
 */
using UnityEngine;
using System.Collections;


public abstract class RaceCollectible : MonoBehaviour
{
	public enum CollectibleState
	{
		None,
		Hidden,
		Collected,
		Available
	}

	protected CollectibleState	m_state;
	protected Collider			m_collider;
	protected PropAutoMover 	m_mover;
    protected bool              m_collectOnce;
	
	[SerializeField]
	protected GameObject m_goParticle;
	[SerializeField]
	protected GameObject m_goMesh;
	[SerializeField]
	protected float	m_secondsBeforeDisappearing;
	
	public TrackManager Track
	{
		get
		{
			return m_mover.Track;
		}
	}
	
	public void Collect()
	{
		SetState(CollectibleState.Collected);
	}
	
	protected virtual void Awake()
	{
		m_collider = gameObject.GetComponent<Collider>();
		m_mover = gameObject.GetComponent<PropAutoMover>();
		m_mover.OnPropActivate += HandlePropActivation;

		Collidable collidable = gameObject.GetComponent<Collidable>();
		if (collidable != null)
		{
			collidable.RaceCollectible = this;
		}
	}
	
	protected void HandlePropActivation(bool p_enabled)
	{
		// Cancels a pending hide from an earlier collection so it cannot fire after the prop is
		// reused; on deactivation the state is otherwise kept.
		StopAllCoroutines();
		
		if (p_enabled)
		{
			SetState(CollectibleState.Available);
		}
	}
	
	protected void SetState(CollectibleState p_state)
	{
		m_state = p_state;
		
		switch (m_state)
		{
			case CollectibleState.Available:
				m_goParticle.SetActive(false);
				m_goMesh.SetActive(true);
				m_collider.enabled = true;
				break;
			case CollectibleState.Collected:
				m_goParticle.SetActive(true);
				m_goMesh.SetActive(false);
				m_collider.enabled = false;
			
				OnCollect();

                if (m_collectOnce)
                {
                    m_mover.SetCollectedFlag(true);
                }

				StartCoroutine(DisableParticle());
				break;
			case CollectibleState.Hidden:
				m_goParticle.SetActive(false);
				m_goMesh.SetActive(false);
				m_collider.enabled = false;
				break;
		}
	}
	
	protected abstract void OnCollect();
	
	protected IEnumerator DisableParticle()
	{
		yield return new WaitForSeconds(m_secondsBeforeDisappearing);
		SetState(CollectibleState.Hidden);
	}
}
