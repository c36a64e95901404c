/*
 * Aims and spins a turret's cogs every frame once Activate has been called. While TargetTransform
 * is set, the pitch transform looks at the target and keeps only its X angle. Without a target, it
 * eases back toward zero. Each cog's rotation is its axis times its speed times the shared Yaw, so
 * changing Yaw turns every cog in proportion.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Zeus.Views
{
    [ExecuteInEditMode]
    public class CogTurretView : MonoBehaviour
    {
        [System.Serializable] public class Cog
        {
            [SerializeField] public float speed;
            [SerializeField] public Vector3 axis;
            [SerializeField] public Transform transform;
        }

        [SerializeField] private Transform masterPitchTransform;
        [SerializeField] private Transform firingLocator;

        [Header("Animation Controls")]
        [SerializeField] private float yaw;
        private bool isActivated = false;

        [Header("Cog Setup")]
        [SerializeField] private List<Cog> cogs = new List<Cog>();

        public float Yaw
        {
            get => yaw;
            set => yaw = value;
        }

        public Transform FiringLocator => firingLocator;

        public void Activate()
        {
            isActivated = true;
        }

        public Transform TargetTransform { get; set; }

        private void Update()
        {
            if (isActivated)
            {
                if (masterPitchTransform != null)
                {
                    if (TargetTransform != null)
                    {
                        masterPitchTransform.LookAt(TargetTransform, Vector3.up);
                        Vector3 full = masterPitchTransform.localEulerAngles;
                        // Clearing Y and Z after LookAt leaves only pitch on this transform.
                        masterPitchTransform.localEulerAngles = new Vector3(full.x, 0, 0);
                    }
                    else
                    {
                        // Lerping by Time.deltaTime closes that fraction of the remaining gap each
                        // frame. This eases out rather than turning at a fixed speed.
                        masterPitchTransform.localEulerAngles = Vector3.Lerp(masterPitchTransform.localEulerAngles,
                        new Vector3(0f, 0f, 0f), Time.deltaTime);
                    }
                }

                for (int i = 0; i < cogs.Count; i++)
                {
                    Cog cog = cogs[i];

                    // Example: axis (0,0,1), speed 2 and yaw 45 set the cog to (0,0,90). The
                    // rotation is set absolutely each frame, not added to.
                    cog.transform.localEulerAngles = cog.axis * cog.speed * yaw;
                }
            }
        }
    }
}
