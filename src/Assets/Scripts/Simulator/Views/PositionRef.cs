/*
 * Keeps the last known position of a watched object and refreshes it from the supplied function
 * only while that object is active in the hierarchy.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Simulator.Views
{
    public class PositionRef
    {
        private Vector3 cachedPos;
        private GameObject goToWatch;
        private Func<Vector3> getActualPos;

        public PositionRef(GameObject goToWatch, Func<Vector3> getActualPos)
        {
            this.goToWatch = goToWatch;
            this.getActualPos = getActualPos;
            this.cachedPos = getActualPos();
        }

        public Vector3 Get()
        {
            // A destroyed or inactive object leaves the last cached value in place.
            if (goToWatch != null && goToWatch.activeInHierarchy)
            {
                cachedPos = getActualPos();
            }

            return cachedPos;
        }
    }
}
