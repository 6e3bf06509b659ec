/*
 * Receives all the node positions of a track at once, as one list.
 */
using UnityEngine;
using System.Collections.Generic;

public interface ITrackNodeSetter
{
	void SetAllNodePositions(List<Vector3> p_nodePositions);
}
