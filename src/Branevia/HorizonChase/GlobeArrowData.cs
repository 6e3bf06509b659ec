/*
 * Holds the cup objects that GlobeArrowTargets reads from a parent to build its arrow lookup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Branevia.HorizonChase
{
    public class GlobeArrowData : MonoBehaviour
    {
        public List<GameObject> Cups;
    }
}
