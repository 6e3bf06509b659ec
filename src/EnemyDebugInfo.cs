/*
 * Shows debug text for one enemy car on a TextMesh. Start finds the EnemyCarTrackView above it,
 * takes its controller as the car and caches fixed values. It also records which flags are set in
 * the configured DebugAttributes mask. Update refreshes the changing values into a dictionary
 * keyed by attribute, then rebuilds the text as a bold group:id header followed by one line per
 * active attribute.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/* DebugInformation
The EnemyDebugInfo script should be placed on only one of the gameobjects in the
EnemyCarTrackView hierarchy.
The attributes shown in the text can be changed through the
EnemyCars object in the Configuration scene.   */

public class EnemyDebugInfo : MonoBehaviour
{
    /// <summary>
    /// Each member is a distinct bit, so several can be combined in one configuration mask.
    /// </summary>
    [Flags]
    public enum DebugAttribute
    {
        CurrentSpeed    = 0x1,
        MaxSpeed        = 0x2,
        NormalizedSpeed = 0x4,
        HoverFactor     = 0x8,
        DriverState     = 0x10,
        IsTurning       = 0x20,
        CurrentOffset   = 0x40,
        DesiredOffset   = 0x80,
    }

    private Dictionary<DebugAttribute, object> m_attributes;
    private List<DebugAttribute>               m_activeAttributes;

    private TextMesh m_textMesh;
    private EnemyCar m_enemyCar;

    public bool DebugTurns = false;

    private int Id
    {
        get;
        set;
    }

    private string GroupName
    {
        get;
        set;
    }

    private void Start()
    {
        m_textMesh = GetComponent<TextMesh>();

        m_attributes = new Dictionary<DebugAttribute, object>();
        m_activeAttributes = new List<DebugAttribute>();

        EnemyCarTrackView enemyCarTrackView = GetComponentInParent<EnemyCarTrackView>();

        if (enemyCarTrackView == null)
        {
            Debug.LogError("EnemyDebugInfo must be placed within an EnemyCarTrackView");
            Destroy(gameObject);
            return;
        }

        SetEnemyCar(enemyCarTrackView.Controller as EnemyCar);

        Array attributes = Enum.GetValues(typeof(DebugAttribute));

        // Find all the attributes that are activated by the user in the DebugAttributes flags enum
        foreach (DebugAttribute debugAttribute in attributes)
        {
            // Tests each single-bit value against the mask; Enum.GetValues yields them in
            // ascending value order, so the text lines follow that order.
            if ((RRApplication.Instance.EnemyCars.DebugAttributes & debugAttribute) != 0)
                m_activeAttributes.Add(debugAttribute);
        }
    }

    private void Update()
    {
        UpdateAttributes();

        StringBuilder stringBuilder = new StringBuilder();

        // Building the text string together from the attributes dictionary
        stringBuilder.AppendFormat("<b><i>{0}:{1}</i></b>", GroupName, Id);

        for (int i = 0; i < m_activeAttributes.Count; i++)
        {
            DebugAttribute attrib = m_activeAttributes[i];
            // All eight attributes are stored by SetEnemyCar or UpdateAttributes before the first
            // Update, so every active key is present.
            stringBuilder.AppendFormat("\n<b>{0}:</b> {1}", attrib, m_attributes[attrib]);
        }

        m_textMesh.text = stringBuilder.ToString();
    }

    private void SetEnemyCar(EnemyCar p_car)
    {
        m_enemyCar = p_car;

        GroupName = p_car.PropertyManager.BaseCarData.GroupName;
        Id = p_car.PropertyManager.BaseCarData.CarId;

        // Max speed and hover factor are read only here and are not refreshed by UpdateAttributes.
        m_attributes[DebugAttribute.MaxSpeed]           = m_enemyCar.MaxSpeedKPH;
        m_attributes[DebugAttribute.HoverFactor]        = m_enemyCar.DriverData.FactorWhenHovering;

        Image img = GetComponentInChildren<Image>();
        Color c = p_car.PropertyManager.BaseCarData.GroupColor;
        // Tints the child Image with the group color at 65% opacity.
        c.a = 0.65f;
        img.color = c;
        
        // An empty group name is shown as UnnamedGroup in the header.
        if (GroupName.Equals(string.Empty))
            GroupName = "UnnamedGroup";

        UpdateAttributes();
    }

    private void UpdateAttributes()
    {

        m_attributes[DebugAttribute.CurrentSpeed]       = m_enemyCar.CurrentSpeedKPH;
        m_attributes[DebugAttribute.NormalizedSpeed]    = m_enemyCar.NormalizedSpeed;
        m_attributes[DebugAttribute.DriverState]        = m_enemyCar.EnemyView.Driver.CurrentState;
        m_attributes[DebugAttribute.IsTurning]          = m_enemyCar.IsTurning;
        m_attributes[DebugAttribute.CurrentOffset]      = m_enemyCar.LateralOffset;
        m_attributes[DebugAttribute.DesiredOffset]      = m_enemyCar.DesiredOffset;
    }
}
