/*
 * Exposes a locator id set in the inspector as a read-only property.
 */
using UnityEngine;

namespace Zeus.Views {

    public class BoneLocatorView : MonoBehaviour {

        [SerializeField]
        private string locatorId;
        
        public string LocatorId {
            get { return locatorId; }
        }
    }
}
