/*
 * Placeholder row whose label shows a localised string; Init returns its GameObject so the caller
 * can parent it directly.
 */
using TMPro;
using UnityEngine;

namespace UI.Screens {
    public class BlankFriendsEntry : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI label;

        public GameObject Init(string mtfKey)
        {
            label.text = LocalisationManager.Instance.LookupString(mtfKey);
            return gameObject;
        }

    }
}
