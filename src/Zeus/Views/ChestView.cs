/*
 * Drives a chest's animation, sound and pooled particle effects through a gacha reveal. Awake
 * hides the chest renderers. BringIn triggers Drop, waits to the end of the frame, then shows the
 * renderers and, on the gacha screen, starts the drop dust and sound. Each Open fires Open the
 * first time and Reveal after that, and spawns the card effect plus a delayed haptic call. Dismiss
 * fires Close, stops the idle effect, and starts the close effect and sound. ReleaseVFX hands the
 * stored effect instances back to the particle manager.
 */
using System;
using System.Collections;
using log4net;
using UnityEngine;
using Zeus.Particles;

namespace Zeus.Views
{
	public class ChestView : MonoBehaviour, IAnimatedChestController
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(ChestView));

		[Header("Chest")]
		// These nodes are used to position specifically made prefabs
		[SerializeField]
		private Transform cardOffsetNode;

		[SerializeField]
		private Transform mainVFXOffsetNode;

		[SerializeField]
		private Transform dustVFXOffsetNode;

		[SerializeField]
		private Renderer[] masterChestRenderer;

		[Header("Chest Sound Setup")]
		[Space(10)]
		[SerializeField]
		private string dropSoundEventId;

		[SerializeField]
		private string openSoundEventId;

		[SerializeField]
		private string closeSoundEventId;

		[SerializeField]
		private string currentRarity;

		[Header("Particle Effects - VFX")]
		[Space(10)]
		[SerializeField]
		protected GameObject idleEffectPrefab;

		[SerializeField]
		protected GameObject dropEffectPrefab;

		[SerializeField]
		protected GameObject closeEffectPrefab;

		[SerializeField]
		protected GameObject cardSpawnEffectPrefab;

		// Object Pooled particle systems
		// Single instance of drop effect per chest animation
		private ParticleSystemGroup dropEffectInstance;

		// Single instance of idle (spawn) effect per chest animation
		private ParticleSystemGroup idleEffectInstance;

		// Single instance of close effect per chest animation
		private ParticleSystemGroup closeEffectInstance;

		// Multiple instances of card spawn effect against a single chest instance are supported
		private ParticleSystemGroup cardSpawnEffectInstance;

		/// <summary>
		/// Found in Awake with GetComponentInChildren, which also checks this object; BringIn, Open
		/// and Close use it without a null check.
		/// </summary>
		private Animator            animator;

		/// <summary>
		/// True from an Open until the next Close; it decides whether Open fires the Open or the
		/// Reveal trigger.
		/// </summary>
		private bool isOpen;

		private int openCounter;

		/// <summary>
		/// Seconds between the card spawn effect and the haptic call.
		/// </summary>
		[SerializeField] private float hapticDelay = 0.1f;

		/// <summary>
		/// World position where revealed cards start, taken from cardOffsetNode.
		/// </summary>
		public Vector3 InitialCardLocation
		{
			get
			{
				return cardOffsetNode.transform.position;
			}
		}

		private void Awake()
		{
			animator = GetComponentInChildren<Animator>();

			foreach (var rend in masterChestRenderer)
			{
				if (rend == null)
				{
					logger.ErrorFormat("The Master Chest Renderer in {0} contains a null item. Skipping renderer for now, but PLEASE FIX ME!", name);
				}
				else
				{
					// Renderers stay off until BringIn's end-of-frame step, so the chest is not
					// seen before the Drop trigger is set.
					rend.enabled = false;
				}
			}
		}

		public virtual void Init(ChestCardDefinition chestDef)
		{
		}

		public void PlayDropEffect()
		{
			if (dropEffectPrefab != null && mainVFXOffsetNode != null)
			{
				// Each call replaces the stored instance, so ReleaseVFX only reaches the latest
				// drop effect.
				dropEffectInstance = ParticleManager.Instance.Instantiate(dropEffectPrefab, dustVFXOffsetNode, Vector3.zero, Vector3.one, true, true);
			}
		}

		public void PlayOpenEffect()
		{
			// Stop drop effect if it's playing
			if (dropEffectInstance != null)
			{
				dropEffectInstance.Stop(true);
			}

			if (idleEffectPrefab != null && mainVFXOffsetNode != null)
			{
				idleEffectInstance = ParticleManager.Instance.Instantiate(idleEffectPrefab, mainVFXOffsetNode, Vector3.zero, Vector3.one, true, true);
			}
		}

		public void PlayCardSpawnEffect()
		{
			if (cardSpawnEffectPrefab != null && mainVFXOffsetNode != null)
			{
				// Only the latest card spawn instance is kept in the field, so ReleaseVFX releases
				// that one.
				cardSpawnEffectInstance = ParticleManager.Instance.Instantiate(cardSpawnEffectPrefab, mainVFXOffsetNode, Vector3.zero, Vector3.one, true, true, 1, false, true);
			}

			// The haptic call is scheduled even when no card spawn prefab is set.
			StartCoroutine(PlayHapticAfterDelay(hapticDelay));
		}

		IEnumerator PlayHapticAfterDelay(float delay)
        {
			yield return new WaitForSeconds(delay);
			PlayHapticEffect();
		}

		public void PlayHapticEffect() 
		{
		}

		public void PlayCloseEffect()
		{
			// Stop idle (spawn) effect if it's playing
			if (idleEffectInstance != null)
			{
				idleEffectInstance.Stop(true);
			}

			if (closeEffectPrefab != null && mainVFXOffsetNode != null)
			{
				closeEffectInstance = ParticleManager.Instance.Instantiate(closeEffectPrefab, dustVFXOffsetNode, Vector3.zero, Vector3.one, true, true, 1, false, true);
			}
		}

		private void PlaySound(string soundEventId)
		{
			// Sound is skipped when the event id is empty or no Fabric EventManager instance
			// exists.
			if (!string.IsNullOrEmpty(soundEventId) && Fabric.EventManager.Instance != null)
			{
				Fabric.EventManager.Instance.PostEvent(soundEventId);
			}
		}

		[ContextMenu("Bring In")]
		public void BringIn(bool gatchaScreen = true)
		{
			StartCoroutine(BringInChestCoroutine(gatchaScreen));
		}

		private IEnumerator BringInChestCoroutine(bool gatchaScreen)
		{
			animator.SetTrigger("Drop");

			//See https://forum.unity.com/threads/animator-setactive-true-not-starting-animator-at-correct-state.313042/
			yield return new WaitForEndOfFrame();

			// The renderers are shown only after the wait, so the chest first appears with the
			// Drop trigger already applied.
			foreach (var rend in masterChestRenderer)
			{
				if (rend == null)
				{
					logger.ErrorFormat("The Master Chest Renderer in {0} contains a null item. Skipping renderer for now, but PLEASE FIX ME!", name);
				}
				else
				{
					rend.enabled = true;
				}
			}

			// With gatchaScreen false, the chest appears with no dust effect and no drop sound.
			if (gatchaScreen)
			{
				PlayDropEffect();
				PlaySound(dropSoundEventId);
			}
		}

		[ContextMenu("Open With Cards Remaining")]
		public void OpenWithCardsRemaining()
		{
			// Context-menu shortcut that opens for a non-final card with rarity "common".
			Open(false, "common");
		}

		public void Open(bool lastCard, string rarity)
		{
			currentRarity = rarity;

			// For example, the first Open fires "Open" and starts the idle effect; a second Open
			// fires only "Reveal". Both calls play the open sound and the card spawn effect.
			if (isOpen)
			{
				animator.SetTrigger("Reveal");
			}
			else
			{
				animator.SetTrigger("Open");
				PlayOpenEffect();
			}

			PlaySound(openSoundEventId);
			PlayCardSpawnEffect();

			isOpen = true;
			openCounter++;
		}

		[ContextMenu("Dismiss")]
		public void Dismiss()
		{
			Close();
		}

		private void Close()
		{
			// Resetting the flag makes the next Open replay the Open trigger and the idle effect.
			isOpen = false;
			animator.SetTrigger("Close");

			// PlayCloseEffect will stop the idle effect
			// Called instantly to avoid pooling issues
			PlayCloseEffect();
			PlaySound(closeSoundEventId);            
		}

		/// <summary>
		/// Ensures particle system group is stopped and returned to object pool if it is still active.
		/// </summary>
		public void ReleaseVFX()
		{
			// Each of the four fields still holds its last instance after release; the fields are
			// not cleared here.
			ParticleManager.ReleaseVFX(dropEffectInstance);
			ParticleManager.ReleaseVFX(idleEffectInstance);
			ParticleManager.ReleaseVFX(closeEffectInstance);
			ParticleManager.ReleaseVFX(cardSpawnEffectInstance);
		}
	}
}
