/*
 * Caches the EndPosition scene objects for lanes 0, 1, 2 and so on, stopping at the first lane
 * without one. GetEndPosition returns them by lane index, or null past the end.
 */
namespace Skiing
{
    using System;
    using System.Runtime.CompilerServices;
    using UnityEngine;
    using System.Collections.Generic;

    public class EndPositionCollector
    {
        private List<Transform> endPositions = new List<Transform>();

        public Transform GetEndPosition(int index)
        {
            if (index >= this.endPositions.Count)
            {
                return null;
            }
            return this.endPositions[index];
        }

        /// <summary>
        /// The search starts from the current count, so a second call only appends lanes found
        /// beyond those already stored.
        /// </summary>
        public void CollectEndPositions()
        {
            while (true)
            {
                Transform item = this.FindEndPosition(this.endPositions.Count);
                if (item == null)
                {
                    break;
                }
                this.endPositions.Add(item);
            }
        }

        private Transform FindEndPosition(int lane)
        {
            GameObject endObject = RacePhysicsManager.FindSceneObjectForLane("EndPosition", lane);
            if (endObject == null)
            {
                return null;
            }
            return endObject.transform;
        }
    }
}
