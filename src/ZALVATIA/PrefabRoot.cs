using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Defines the link between the component and the file ID.
    /// </summary>   
    [ExecuteInEditMode]
    public sealed class PrefabRoot : MonoBehaviour
    {
        /// <summary>
        /// Prefab FileIDs - there is one for each PrefabLink component.
        /// </summary>
        [SerializeField]
        private int[] fileIDs;

        /// <summary>
        /// Prefab components - there is one for PrefabLink component.
        /// </summary>
        [SerializeField]
        private Component[] fileComponents;

        /// <summary>
        /// Prefab asset GUID.
        /// </summary>
        [SerializeField]
        private int prefabGuid;

        /// <summary>
        /// Returns the prefab GUID.
        /// </summary>
        public int PrefabGuid
        {
            get { return prefabGuid; }
        }

		/// <summary>
		/// Built on the first FindFileID call when fileComponents is non-empty; keyed by component
		/// instance ID.
		/// </summary>
		private Dictionary<int,int> componentToFileIDDictionary;
        /// <summary>
        /// Find the component by its FileID
        /// </summary>
        public Component FindComponent(int fileID)
        {
            // fileIDs and fileComponents are parallel arrays: index i pairs a fileID with its
            // component. Returns the first match, or null when none matches.
            int c = fileIDs.Length;
            for (int i = 0; i < c; i++)
            {
                if (fileIDs[i] == fileID)
                {
                    return fileComponents[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Safe search for fileID, by using a dictionary.		
        /// </summary>
        public int FindFileID(Component comp)
        {
            int c = fileComponents.Length;

            // Try to search the component by using a dictionary:
            if (c > 0)
            {
                // A null comp throws here when the arrays are non-empty.
                var compID = comp.GetInstanceID();
                if (componentToFileIDDictionary == null)
                {
                    // The first call answers from the newly built dictionary and returns 0 for a
                    // miss, without the reference search below.
                    return BuildComponentToFileIDDictionary(compID);
                }

                int val;
                if (componentToFileIDDictionary.TryGetValue(compID, out val))
                {
                    return val;
                }
            }

            // Fall back to searching the components by reference:
            for (int i = 0; i < c; i++)
            {
                if (fileComponents[i] == comp)
                {
                    return fileIDs[i];
                }
            }

            // 0 means no component matched.
            return 0;
        }

        /// <summary>
        /// Builds the instance ID to fileID dictionary and returns the fileID of the given instance ID.
        /// </summary>
        int BuildComponentToFileIDDictionary(int tstCompID)
        {
            int c = fileComponents.Length;
            componentToFileIDDictionary = new Dictionary<int, int>(c);

            int tstFileID = 0;

            for (int i = 0; i < c; i++)
            {
                var comp = fileComponents[i];
                // Missing or destroyed components test false here, so they never enter the
                // dictionary.
                if (!comp) continue;

                var fileID = fileIDs[i];
                var id = fileComponents[i].GetInstanceID();
                
                if (id == tstCompID)
                {
                    tstFileID = fileID;
                }

                // If a component appears twice, the later index's fileID overwrites the earlier
                // one.
                componentToFileIDDictionary[id] = fileID;
            }

            return tstFileID;
        }

        public void OnDestroy()
        {
            //break reference loops
            ReleaseObjectReferences(); //break reference loop - in case this one is left owner
        }

        internal void ReleaseObjectReferences()
        {
            // After this, FindComponent and FindFileID throw on Length, as both arrays are null.
            fileIDs = null;
            fileComponents = null;
        }

    }
}
