/*
 * Builds lookup tables from TrackTextureInfoHolder components under this object and from a
 * serialized list of lane transitions. GetList collects each holder's Info sorted by texture name,
 * and CreateTextureDictionary groups that list by NumberOfLanes, so each group keeps name order.
 * Transitions go into a nested map from original to new lane count. Awake builds both maps;
 * RefreshTextureLists and setting HasChangedChildren to true rebuild only the texture side.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackTextureLoader : MonoBehaviour
{
	/// <summary>
	/// Fills the list on first read; with no holders it keeps its serialized contents.
	/// </summary>
	private List<TrackTextureInfo> m_list {
		get {
			if (_list == null) {
				GetList();
			}
			return _list;
		}
	}

	public TrackParticle DefaultInsideParticle;
	public TrackParticle DefaultOutsideParticle;

	[SerializeField][HideInInspector]
	private List<TrackTextureInfo> _list;
	[SerializeField][HideInInspector]
	private List<TrackTransitionInfo> m_transitionList;

	private Dictionary< int, List<TrackTextureInfo> > m_dictionary;
	private Dictionary< int, Dictionary<int, Texture> > m_transitionDictionary;

	public bool HasChangedChildren {
		set {
			if (value) {
				GetList();
				CreateTextureDictionary();
			}
		}
	}
		
	void Awake()
	{
		GetList();
		CreateDictionaries();
	}

	public void RefreshTextureLists() {
		GetList();
		CreateTextureDictionary();
	}

	private void GetList() {
		TrackTextureInfoHolder[] temp = GetComponentsInChildren<TrackTextureInfoHolder>();

		// With no holders, the previous contents stay in place instead of being cleared.
		if (temp == null || temp.Length <= 0) {
			return;
		}

		if (_list == null) {
			_list = new List<TrackTextureInfo>();
		} else {
			_list.Clear();
		}

		for (int i = 0; i < temp.Length; ++i) {
			_list.Add(temp[i].Info);
		}

		// Sorting by texture name makes GetFirstTrackTextureInfo return the lowest name.
		_list.Sort(delegate(TrackTextureInfo a, TrackTextureInfo b) {
			return a.TrackTexture.name.CompareTo (b.TrackTexture.name);
		});
	}

	void CreateDictionaries() {
		CreateTextureDictionary();
		CreateTransitionDictionary();
	}

	void CreateTextureDictionary() {
		m_dictionary = new Dictionary<int, List<TrackTextureInfo>>();

		for (int i = 0; i < m_list.Count; i++) {
			if (!m_dictionary.ContainsKey(m_list[i].NumberOfLanes)) {
				m_dictionary.Add(m_list[i].NumberOfLanes, new List<TrackTextureInfo>());
			}

			m_dictionary[m_list[i].NumberOfLanes].Add(m_list[i]);
		}
	}

	public List<TrackTextureInfo> GetTrackTextureList() {
		return m_list;
	}

	public Dictionary<int, List<TrackTextureInfo>> GetTextureDictionary() {
		// Rebuilt on every call, so it reflects the current list.
		CreateTextureDictionary();
		return m_dictionary;
	}

	void CreateTransitionDictionary() {
		m_transitionDictionary = new Dictionary<int, Dictionary<int, Texture>>();

		for (int i = 0; i < m_transitionList.Count; i++) {
			int bigger = m_transitionList[i].OriginalNumberOfLanes;
			int smaller = m_transitionList[i].NewNumberOfLanes;

			if (!m_transitionDictionary.ContainsKey(bigger)) {
				m_transitionDictionary.Add(bigger, new Dictionary<int, Texture>());
			}
			// Only the first texture for a lane pair is kept; later duplicates are ignored.
			if (!m_transitionDictionary[bigger].ContainsKey(smaller)) {
				m_transitionDictionary[bigger].Add(smaller, m_transitionList[i].TransitionTexture);
			}
		}
	}

	public Texture GetTransitionTexture(int p_bigger, int p_smaller)
	{
		if (m_transitionDictionary == null) {
			CreateTransitionDictionary();
		}

		// The Dictionary indexers throw KeyNotFoundException for a missing pair, while
		// GetTrackTransitionInfo returns null.
		return m_transitionDictionary[p_bigger][p_smaller];
	}

	//Return the first info of the list. 
	internal TrackTextureInfo GetFirstTrackTextureInfo() {
		// Throws when the list is empty.
		return m_list[0];
	}

	public TrackTransitionInfo GetTrackTransitionInfo(int p_bigger, int p_smaller)
	{
		int count = m_transitionList.Count;

		for (int i = 0; i < count; i++) {
			if (m_transitionList[i].OriginalNumberOfLanes.Equals(p_bigger) && m_transitionList[i].NewNumberOfLanes.Equals(p_smaller)) {
				return m_transitionList[i];
			}
		}
		return null;
	}
}
