/*
 * Shared hero animation-event handler that spawns particles through the ParticleManager singleton
 * and posts sound events through EventManager. The static TriggeredFx overloads pair an optional
 * prefab with an optional sound, and the Play methods feed them this object's serialized values.
 * Subclasses add their own effects and trim joints with DeleteChildVFXInstances.
 */
using Fabric;
using log4net;
using UnityEngine;
using Zeus.Particles;

public class HeroAnimationEventHandler : MonoBehaviour
{
		private static readonly ILog logger = LogManager.GetLogger (typeof(HeroAnimationEventHandler));

		[Header ("VFX")]
		[SerializeField]
		private GameObject exitPlayVfx = null;

		[SerializeField]
		private GameObject enterPlayVfx = null;

		[SerializeField]
		private GameObject burstVfx = null;

		[SerializeField]
		private GameObject attackVFX = null;

		[Header ("SFX")]
		[SerializeField]
		private string exitPlaySfx;

		[SerializeField]
		private string enterPlaySfx;

		[SerializeField]
		private string burstSfx;

		[SerializeField]
		private string attackSfx;

		[Header ("VFX positions")]
		[SerializeField]
		private Transform attackVFXJoint = null;

		[SerializeField]
		private bool ParentAttackVFX = false;

		/// <summary>
		/// A null prefab skips the particles and returns null, and a null or empty event skips the
		/// sound. The scale is uniform, so 2 gives (2, 2, 2).
		/// </summary>
		public static ParticleSystemGroup TriggeredFx (GameObject prefab, float scale, string sfxEvent, Vector3 position)
		{
			ParticleSystemGroup inst = null;
			if (prefab != null)
				inst = UnitySingleton<ParticleManager>.Instance.Instantiate (prefab, null, position, Vector3.one * scale);
			
			if (!string.IsNullOrEmpty (sfxEvent))
				EventManager.Instance.PostEvent (sfxEvent);

			return inst;
		}

		public static ParticleSystemGroup TriggeredFx (GameObject prefab, float scale, string sfxEvent, Transform parent, Vector3 localPosition)
		{
			ParticleSystemGroup inst = null;
			if (prefab != null)
				inst = UnitySingleton<ParticleManager>.Instance.Instantiate (prefab, parent, localPosition, Vector3.one * scale);

			if (!string.IsNullOrEmpty (sfxEvent))
				EventManager.Instance.PostEvent (sfxEvent);

			return inst;
		}

// --- Flow Utility ---
		public void PlayExitPlayFx()
		{
			TriggeredFx (exitPlayVfx, 1f, exitPlaySfx, transform.position);
		}

		public void PlayEnterPlayFx()
		{
			TriggeredFx (enterPlayVfx, 1f, enterPlaySfx, transform.position);
		}

		public void PlayBurstFx()
		{
			TriggeredFx (burstVfx, 1f, burstSfx, transform.position);
		}

// --- Default Attack ---		
		public void PlayAttackFx ()
		{
			// With ParentAttackVFX set, the effect is attached to attackVFXJoint at zero local
			// offset. Otherwise it is placed unparented at the joint's world position, or at the
			// hero's position when no joint is set. The sound is posted whether or not a prefab
			// exists.
			if(attackVFX != null)
			{
				if(ParentAttackVFX)
				{
					UnitySingleton<ParticleManager>.Instance.Instantiate(attackVFX, attackVFXJoint, Vector3.zero, Vector3.one);
				}
				else
				{
					Vector3 vfxPosition = attackVFXJoint != null ? attackVFXJoint.position : transform.position;
					UnitySingleton<ParticleManager>.Instance.Instantiate(attackVFX, null, vfxPosition, Vector3.one);
				}
			}
			if (!string.IsNullOrEmpty (attackSfx))
				EventManager.Instance.PostEvent (attackSfx);

			logger.DebugFormat ("Attaching Fx at position: {0}", attackVFXJoint != null ? attackVFXJoint.position : transform.position);
		}

		public void PlayAttackSFX()
		{
			if (!string.IsNullOrEmpty (attackSfx))
				EventManager.Instance.PostEvent (attackSfx);
		}

		/// <summary>
		/// Walks from the last child down to index 1: with three children it destroys indices 2 and
		/// 1, and with one child or none it destroys nothing.
		/// </summary>
		protected void DeleteChildVFXInstances(Transform t)
		{
			int childNumber = t.childCount;
			for(int i = childNumber - 1; i > 0; i--)
			{
				Destroy(t.GetChild(i).gameObject);
			}
		}
}
