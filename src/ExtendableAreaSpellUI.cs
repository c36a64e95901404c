/*
 * Draws a stretchable indicator for an area spell. The static factory tilts a supplied pivot
 * according to a world range, parents a prefab instance under it and sizes its scaler and tip.
 * ExtendTo is then called with a cursor position whenever the area should follow it. ExtendTo
 * reads Pivot, which only the factory sets, so instances need to come from
 * CreateExtendableAreaObject.
 */
using System;
using UnityEngine;
using Zeus;

    public class ExtendableAreaSpellUI : MonoBehaviour
    {
        [SerializeField] private Transform scaler;
        [SerializeField] private Transform tip;

        public GameObject Pivot { get; private set; }

        /// <summary>
        /// Slides the cursor along world z onto the plane through the pivot whose normal is the
        /// pivot's up, so that dot(target - pivot, up) is zero. The visual then faces that point,
        /// its length becomes the pivot-to-target distance, and the tip sits at that length. If up
        /// has no z component the division is by zero.
        /// </summary>
        public void ExtendTo(Vector3 cursorPosition)
        {
            var localHeight = Pivot.transform.up;
            var pivotPos = Pivot.transform.position;
            var width = Vector3.Dot((pivotPos - cursorPosition), localHeight) / localHeight.z;
            var actualTargetPos = cursorPosition + new Vector3(0, 0, width);
            transform.LookAt(actualTargetPos, localHeight);
            var localScale = scaler.localScale;
            localScale.z = Vector3.Distance(pivotPos, actualTargetPos);
            scaler.localScale = localScale;
            tip.localPosition = new Vector3(0, 0, localScale.z);
        }

        public static ExtendableAreaSpellUI CreateExtendableAreaObject(Vector3 worldRange,  GameObject pivot, GameObject extendableAreaPrefab)
        {
            //algebra to get height and scale - remember ship is rotated forward 90degrees, its z is its height
            var cosRatio = worldRange.y / worldRange.x;
            // Example: a range of (10, 5) gives a ratio of 0.5 and an angle of 60 degrees, so the
            // pivot's x rotation is -30. Ratios outside -1..1 make Acos return NaN.
            var realHeightInDegrees = Mathf.Acos(cosRatio) * Mathf.Rad2Deg;
            pivot.transform.localEulerAngles = new Vector3(-90f + realHeightInDegrees, 0, 0); //rotate up symmetrical about x axis by the amount of degrees the radial range is out is on the y axis
            var instance = UnityEngine.Object.Instantiate(extendableAreaPrefab);
            var instanceTransform = instance.transform;
            instanceTransform.SetParent(pivot.transform);
            instanceTransform.localRotation = Quaternion.identity;
            instanceTransform.localPosition = Vector3.zero;
            var extendableArea = instance.GetComponent<ExtendableAreaSpellUI>();
            extendableArea.scaler.localScale = new Vector3(worldRange.x * 2f, 1, 1);
            extendableArea.tip.localScale = new Vector3(worldRange.x * 2f, worldRange.x * 2f, 1);
            extendableArea.Pivot = pivot;
            var renderers = extendableArea.GetComponentsInChildren<Renderer>();
            foreach (var t in renderers)
            {
                t.sortingOrder = -32099;
            }
            return extendableArea;
        }
        
    }
