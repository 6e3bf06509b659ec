using UnityEngine;
using System.Collections. Generic;
using System.Collections;

/// <summary>
/// List with bools to help declare which indexes are true or false
/// Usefull for save/load keeping elements order and value
/// </summary>
public class Boolable<T>
{
    #region Fields

    /// <summary>
    /// Parallel lists: index i of m_boolList is the flag for item i.
    /// </summary>
    [SerializeField] List<T>    m_list;
    [SerializeField] List<bool> m_boolList;

    #endregion Fields

    #region Constructors

    public Boolable()
    {
        m_list      = new List<T>();
        m_boolList  = new List<bool>();
    }

    public Boolable(int p_capacity)
    {
        m_list      = new List<T>(p_capacity);
        m_boolList  = new List<bool>(p_capacity);
    }

    public Boolable(IEnumerable<T> p_collection)
    {
        m_list = new List<T>();
        m_boolList = new List<bool>();

        foreach (var i_item in p_collection)
        {
            Add(i_item);
        }
    }

    #endregion Constructors

    #region Properties

    public List<T> ValueList
    {
        get { return m_list; }
    }

    #endregion Properties

    #region Public Methods

    public bool IsSelected(int p_index)
    {
        return m_boolList[p_index];
    }

    public int IndexOf(T p_item)
    {
        return m_list.IndexOf(p_item);
    }

    public void Insert(int p_index, T p_item)
    {
        m_list.Insert(p_index, p_item);
        m_boolList.Insert(p_index, false);
    }

    public void Insert(int p_index, T p_item, bool p_boolean)
    {
        m_list.Insert(p_index, p_item);
        m_boolList.Insert(p_index, p_boolean);
    }

    /// <summary>
    /// Removes the item and its flag, keeping later flags in line with their items.
    /// </summary>
    public void RemoveAt(int p_index)
    {
        m_list.RemoveAt(p_index);
        m_boolList.RemoveAt(p_index);
    }

    public T this[int p_index]
    {
        get
        {
            return m_list[p_index];
        }
        set
        {
            m_list[p_index] = value;
        }
    }

    public void Add( T p_item )
    {
        m_list.Add(p_item);
        m_boolList.Add(false);
    }

    public void Add( T p_item, bool p_boolean )
    {
        m_list.Add(p_item);
        m_boolList.Add(p_boolean);
    }

    /// <summary>
    /// Items added here all get false flags.
    /// </summary>
    public void AddRange( IEnumerable<T> p_collection )
    {
        foreach (var i_item in p_collection)
        {
            m_list.Add(i_item);
            m_boolList.Add(false);
        }
    }

    /// <summary>
    /// Clears both the items and their flags.
    /// </summary>
    public void Clear()
    {
        m_list.Clear();
        m_boolList.Clear();
    }

    public bool Contains( T p_item )
    {
        return m_list.Contains(p_item);
    }

    public int Count
    {
        get
        {
            return m_list.Count;
        }
    }

    public bool Remove( T p_item )
    {
        // The index is taken before removal so the matching flag can be removed; Remove takes the
        // first match, as IndexOf does.
        int itemListIndex = m_list.IndexOf(p_item);
        if (m_list.Remove(p_item))
        {
            // if a change is made to m_list, remove the item from m_boolList as well
            m_boolList.RemoveAt(itemListIndex);
            return true;
        }
        return false;
    }
    #endregion Public Methods
}

[System.Serializable]
public class BoolableStrings : Boolable<string>{ }
