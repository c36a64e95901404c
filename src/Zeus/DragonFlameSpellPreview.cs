/*
 * Scales a quad to match a flame spell's damage area and logs that area. The area's x and y become
 * the quad's x and y scale, and z stays at 1.
 */
using log4net;
using UnityEngine;

namespace Zeus
{
    public class DragonFlameSpellPreview : MonoBehaviour
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DragonFlameSpellView));

        [SerializeField]
        private Transform QuadTransform;

        public void Init(Vector3 damageArea)
        {
            logger.InfoFormat("Damage area: {0}", damageArea);
            QuadTransform.localScale = new Vector3(damageArea.x, damageArea.y, 1);
        }
    }
}
