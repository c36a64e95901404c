/*
 * Floating label for elixir spent. BringIn writes the cost with a leading minus, and Remove
 * destroys the object.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Zeus.Views
{
    public class ElixirSpentView : MonoBehaviour
    {
        [SerializeField] TextMeshProUGUI costLabel;

        public void BringIn(int elixerCost)
        {
            // Example: a cost of 3 shows as "-3".
            costLabel.text = string.Format("-{0}", elixerCost);
        }

        [PublicAPI]
        public void Remove()
        {
            Destroy(gameObject);
        }
    }
}
