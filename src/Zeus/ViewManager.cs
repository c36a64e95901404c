/*
 * Drives every on-screen element of a match from simulation events: it spawns troop, tower,
 * obstacle, castle and spell views from prefabs, moves them as events arrive, and destroys them on
 * death or cleanup. Views live in a map keyed by view type and then by simulation id. Almost every
 * event handler looks its target up in that map by id and quietly ignores ids it does not know.
 * SetupBackground must run before BringInIntro, because the intro slides the left and right layers
 * it creates. SpawnObstacle must also run before anything that needs a castle hero, since it fills
 * the friendly and enemy hero fields that the intro audio, troop deaths, spells and
 * DismissWithOutro read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Simulator.Views;
using DG.Tweening;
using Fabric;
using log4net;
using Dravetor.Simulation;
using Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Particles;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using Zeus.Views;
using Random = UnityEngine.Random;
using GridVector = Zeus.Simulation.GridVector;

namespace Zeus {
    /// <summary>
    /// Scene component that turns simulation ids and grid positions into live view objects, and
    /// answers position and view queries through ViewGetter.
    /// </summary>
    public class ViewManager : MonoBehaviour, ViewGetter {
		private static readonly ILog logger = LogManager.GetLogger(typeof(ViewManager));

		/// <summary>
		/// All destroys the tracked views and the background layers; SimulatedElementsOnly destroys
		/// the tracked views but keeps the layers.
		/// </summary>
		public enum ViewCleanupOption { All, SimulatedElementsOnly };

		/// <summary>
		/// Prefix under a Resources folder; InstantiateMissile appends the missile name to it.
		/// </summary>
		private const string MISSILE_ASSET_PATH = "Missiles/";

		public const float DEPTH_SCALE = 0.01f; //if we need this to change, then we'll have some weirdness in the simulation, since the z height will not match in the distance check

		/// <summary>
		/// When on in the editor, Update draws the simulation grid as red debug lines.
		/// </summary>
		[Header("Debug")]
		[SerializeField]
		private bool showGrid = false;
		[Space(10)]

		[Header("UI Things")]
		[SerializeField]
		private GameObject shieldPrefab;

		[SerializeField]
		private Animator overtimeAnimator;

		[SerializeField]
		private GameObject bridgeViewPrefab;

		[SerializeField]
		private GameObject bridgeAtRejoinViewPrefab;

		[SerializeField]
		private GameObject islandClashFX;

		[Header("Materials")]
		public Material defaultUnitSpriteMaterial;
		[Space(10)]

		[Header("Visual FX (Other)")]
		[SerializeField]
		private ParticleSystem towerUpgradeVfx; // assign in the inspector

		/// <summary>
		/// Lane that takes the player's spawn input; SetUpLane wires its events and
		/// SwitchOffSpawning turns off its collider.
		/// </summary>
		public Zeus.Gameplay.Lane inputLane;

		public GameObject SummonSpellEffectPrefab;

		/// <summary>
		/// Overlay marking where units cannot be placed; it is hidden at Start, shown by
		/// VisualiseValidSpawnArea, and hidden again when spawning ends or the match ends.
		/// </summary>
		public UnplayableArea UnspawnableArea;

		/// <summary>
		/// Timings and offsets for the match intro: layers slide in from offscreenPositionX,
		/// backgrounds sit backgroundOffsetX from centre, and islandClashFXDelay delays both the
		/// clash effect and the start of the music.
		/// </summary>
		[Space(10)]
		[Header("Intro Animation")]
		[SerializeField]
		private float offscreenPositionX = 5f;
		[SerializeField]
		private float totalAnimationTime = 1.6f;
		[SerializeField]
		private Ease animationInEase = Ease.Linear;
		[SerializeField]
		private float backgroundOffsetX = 0.18f;
		[SerializeField]
		private float cameraOffsetX = -1.12f;
		[SerializeField]
		private float cameraMoveTime = 0.4f;
		[SerializeField]
		private float cameraMoveDelay = 3f;
		[SerializeField]
		private float cameraZoomFrom = -1f;
		[SerializeField]
		private float cameraZoomDelay = 1f;
		[SerializeField]
		private float cameraZoomTime = 1f;
		[SerializeField]
		public float bringInBridgesDelay = 1f;
		[SerializeField]
		private float islandClashFXDelay = 0.9f;

		/// <summary>
		/// Upper bound in seconds on the random delay added before a troop's drop-in animation.
		/// </summary>
		[Header("Visual Tweaks")]
		public float spawnVariationSeconds = 0.25f;

		/// <summary>
		/// Only valid after Awake has created the tower entry; reading it earlier throws
		/// KeyNotFoundException.
		/// </summary>
		public Dictionary<int, Component> TowerViews => views[typeof(SimTowerView)];

		private GameObject currentBackground = null;
		private BridgeView bridgeView;

		/// <summary>
		/// Maps a view type to a map from simulation id to view. Only the six types registered in
		/// Awake are stored; AddView ignores any other type.
		/// </summary>
		private Dictionary<System.Type, Dictionary<int, Component>> views = new Dictionary<System.Type, Dictionary<int, Component>>();

		/// <summary>
		/// Objects destroyed by CleanUpRemainingViews under either option, skipping any that are
		/// already gone.
		/// </summary>
		private List<GameObject> destroyOnCleanup = new List<GameObject>();

		/// <summary>
		/// Towers still standing on each side; DismissWithOutro destroys the losing side's towers
		/// from these lists, and TowerDies removes a tower from its list.
		/// </summary>
		private List<SimTowerView> friendlyTowers = new List<SimTowerView>();
		private List<SimTowerView> enemyTowers = new List<SimTowerView>();

		/// <summary>
		/// Filled by SpawnObstacle when a castle prefab carries an ICastleHero, and read without
		/// null checks by DismissWithOutro and the hero position methods.
		/// </summary>
		private ICastleHero friendlyCastleHero;
		private ICastleHero enemyCastleHero;

		/// <summary>
		/// Troops that have spawned and not yet died; DismissWithOutro sends each one GameOver.
		/// </summary>
		private List<SimTroopView> allAliveTroopViews = new List<SimTroopView>();

		/// <summary>
		/// Upgrade effect currently attached to each tower id; a tower has at most one entry.
		/// </summary>
		private readonly Dictionary<int, ParticleSystem> towerUpgradeVfxDictionary = new Dictionary<int, ParticleSystem>();
		/// <summary>
		/// Missile prefabs loaded from Resources, keyed by full asset path, so each one is loaded
		/// only once.
		/// </summary>
		private Dictionary<string, GameObject> missilePrefabCache = new Dictionary<string, GameObject>();

		private GameObject fireArrowBone;
		private Transform rootLayer;
		private Transform leftLayer;
		private Transform rightLayer;
		private GameObject leftBG;
		private GameObject rightBG;

		private ArenaView leftArenaView;

		/// <summary>
		/// Alive-troop counters per side; TroopDies uses them to know when a side's field has
		/// emptied so its hero can go idle.
		/// </summary>
		private int heroTroopsAlive;
		private int enemyTroopsAlive;

		/// <summary>
		/// Registers the view types that AddView and GetView accept. This must happen before any
		/// spawn, or the views would be dropped.
		/// </summary>
		private void Awake() {
			views[typeof(SimTroopView)] = new Dictionary<int, Component>();
			views[typeof(SimTowerView)] = new Dictionary<int, Component>();
			views[typeof(SimPlotView)] = new Dictionary<int, Component>();
			views[typeof(TargetedSpellView)] = new Dictionary<int, Component>();
			views[typeof(SimObstacleView)] = new Dictionary<int, Component>();
			views[typeof(SummonSpellView)] = new Dictionary<int, Component>();
		}

		private void Start() {
			UnspawnableArea.gameObject.SetActive(false);
		}

		/// <summary>
		/// Empties the tower lists so a later outro does not act on towers from this match.
		/// </summary>
		private void Clear() {
			enemyTowers.Clear();
			friendlyTowers.Clear();
		}

		/// <summary>
		/// Draws horizontal lines at every 20 grid units from 0 to 480 (25 lines) and vertical
		/// lines every 25 units from 50 to 950 (37 lines), all in unmirrored orientation.
		/// </summary>
		public void Update() {
			if (Application.isEditor && showGrid) {
				for (var i = 0; i <= 480; i += 20) {
					var v1 = MapHelper.GridToWorldPosition(new GridVector(50, i), false);
					var v2 = MapHelper.GridToWorldPosition(new GridVector(950, i), false);
					Debug.DrawLine(v1, v2, Color.red);
				}

				for (var i = 50; i <= 950; i+= 25) {
					var v1 = MapHelper.GridToWorldPosition(new GridVector(i, 0), false);
					var v2 = MapHelper.GridToWorldPosition(new GridVector(i, 480), false);
					Debug.DrawLine(v1, v2, Color.red);
				}
			}
		}

		/// <summary>
		/// The hero counts as the enemy when its faction differs from the local player's, so hiding
		/// Player2's hero while playing as Player1 hides the enemy castle's hero.
		/// </summary>
		public void HideHero(Faction playerHeroToHide, Faction playersFaction)
		{
			var heroToHide = GetHero(playerHeroToHide != playersFaction);
			heroToHide.Hero.gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns null when the stored hero is missing or is not a SimCastleView.
		/// </summary>
		public SimCastleView GetHero(bool isEnemy) {
			return GetCastleHero(isEnemy) as SimCastleView;
		}

		/// <summary>
		/// Builds a root layer holding a left and a right layer, loads both side backgrounds into
		/// them hidden, and adds the bridge prefab. ShowBackgrounds and BringInIntro reveal and
		/// animate these later.
		/// </summary>
		public void SetupBackground(int leftHeroId, int rightHeroId, bool isRejoining) {
			// Any previous root is destroyed first so a new match does not stack a second
			// background set.
			if (rootLayer != null) {
				Destroy(rootLayer.gameObject);
				rootLayer = null;
			}

			// destroy existing layers

			// if they are null, create new layers
			if (rootLayer == null) {
				// New layers are created only where the field is null, so layers that still exist
				// are reused and re-parented under the new root.
				GameObject rootLayerObject = new GameObject("View Layer: Root");
				rootLayer = rootLayerObject.transform;
			}

			if (leftLayer == null) {
				GameObject leftLayerObject = new GameObject("View Layer: Left");
				leftLayer = leftLayerObject.transform;
			}

			if (rightLayer == null) {
				GameObject rightLayerObject = new GameObject("View Layer: Right");
				rightLayer = rightLayerObject.transform;
			}

			leftLayer.SetParent(rootLayer);
			rightLayer.SetParent(rootLayer);

			// The path is built from the hero id and side, so hero 3 on the left loads
			// Assets/Art/Arenas/Hero-3-Left.prefab.
			string sceneBGAssetPathLeft = "Assets/Art/Arenas/Hero-" + leftHeroId + "-Left.prefab";
			string sceneBGAssetPathRight = "Assets/Art/Arenas/Hero-" + rightHeroId + "-Right.prefab";

			// load foreground BG assets from disk
			leftBG = AssetLoader.Instance.Instantiate(sceneBGAssetPathLeft);
			rightBG = AssetLoader.Instance.Instantiate(sceneBGAssetPathRight);
			// Kept so BringInIntro can play the arena's bring-in and island clash effects; only
			// the left background is used for this.
			leftArenaView = leftBG.GetComponent<ArenaView>();

			SpriteRenderer leftSpriteRenderer = leftBG.GetComponentInChildren<SpriteRenderer>();
			// Puts both backgrounds near the bottom of the sortingOrder range, below the -32099
			// used for ground spell effects.
			leftSpriteRenderer.sortingOrder = -32102;

			SpriteRenderer rightSpriteRenderer = rightBG.GetComponentInChildren<SpriteRenderer>();
			rightSpriteRenderer.sortingOrder = -32102;

			// move background assets responsibility to left and right layers accordingly
			leftBG.transform.SetParent(leftLayer);
			rightBG.transform.SetParent(rightLayer);
			// The left background sits at z 19.9 and the right at 20, so their depths differ
			// slightly where they overlap. Each is shifted horizontally toward the other by
			// backgroundOffsetX.
			leftBG.transform.localPosition = new Vector3(backgroundOffsetX, 0, 19.9f);
			rightBG.transform.localPosition = new Vector3(-backgroundOffsetX, 0, 20);
			// Hidden until ShowBackgrounds is called.
			leftBG.SetActive(false);
			rightBG.SetActive(false);

			// bridges
			if (isRejoining) {
				// The rejoin bridge object is not stored in bridgeView, so BringInIntro and
				// ShowBridges act only on the bridge created in the other branch.
				GameObject bridgesAtRejoinObject = Instantiate(bridgeAtRejoinViewPrefab);
				bridgesAtRejoinObject.transform.SetParent(rootLayer);
			} else {
				GameObject bridgeViewObject = Instantiate(bridgeViewPrefab);
				bridgeViewObject.transform.SetParent(rootLayer);
				bridgeView = bridgeViewObject.GetComponent<BridgeView>();
				// Kept hidden until the intro or ShowBridges activates it.
				bridgeView.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Waits so the music starts with the island clash effect, then switches from menu music to
		/// match music.
		/// </summary>
		private IEnumerator StartGameAudio(float delay) {
			yield return new WaitForSeconds(delay);

			// Stop menu music
			EventManager.Instance.PostEvent("mus_menu", EventAction.StopSound);

			// The tutorial in its no-time-limit mode gets its own track in place of the gameplay
			// base and hero tracks.
			if (TutorialController.Instance != null && TutorialController.Instance.CheckFlags(TutorialController.StateFlags.NoTimeLimit)) {
				EventManager.Instance.PostEvent("mus_tutorial", EventAction.PlaySound);
			} else {
				// Start Music
				EventManager.Instance.PostEvent("mus_gameplay_base", EventAction.PlaySound);

				// Each castle hero has its own music event layered over the base track.
				string leftMusicKey = GetHero(true).MusicKey;
				string rightMusicKey = GetHero(false).MusicKey;
				EventManager.Instance.PostEvent(leftMusicKey, EventAction.PlaySound);

				// When both sides use the same hero the key is posted only once, so the same track
				// does not start twice.
				if (leftMusicKey != rightMusicKey) {
					EventManager.Instance.PostEvent(rightMusicKey, EventAction.PlaySound);
				}
			}
		}

		public void ShowBackgrounds() {
			leftBG.SetActive(true);
			rightBG.SetActive(true);
		}

		[ContextMenu("BringInIntro")]
		public void BringInIntro(System.Action onComplete, ScaleWithCamera gameplayCamera) {
			if (bridgeView != null) {
				bridgeView.gameObject.SetActive(true);
			}

			// Left starts at -offscreenPositionX and right at +offscreenPositionX; with the
			// default of 5 each layer travels 5 units to meet in the middle over
			// totalAnimationTime.
			leftLayer.localPosition = new Vector3(-offscreenPositionX, 0, 0);
			rightLayer.localPosition = new Vector3(offscreenPositionX, 0, 0);

			leftLayer.DOMoveX(0, totalAnimationTime).SetEase(animationInEase).OnStepComplete(() => {
				onComplete();
			});
			rightLayer.DOMoveX(0, totalAnimationTime).SetEase(animationInEase);

			gameplayCamera.TriggerIntro();

			if (bridgeView != null) {
				bridgeView.BringIn(bringInBridgesDelay);
			}

			if (leftArenaView != null) {
				leftArenaView.BringIn();
				StartCoroutine(leftArenaView.PlayIslandClashVFX(islandClashFX, islandClashFXDelay, gameplayCamera));
			}

			StartCoroutine(StartGameAudio(islandClashFXDelay));
		}

		/// <summary>
		/// Stops every match music event, plays the outro on the camera, troops and castles, then
		/// picks the victory, defeat or draw reaction. This relies on both castle heroes having
		/// been set by SpawnObstacle.
		/// </summary>
		public void DismissWithOutro(GameOverResult gameOverState, Faction playersFaction, bool wasTimeout) {
			UnspawnableArea.gameObject.SetActive(false);

			EventManager.Instance.PostEvent("mus_gameplay_base", EventAction.StopSound);
			EventManager.Instance.PostEvent("mus_gameplay_overtime", EventAction.StopSound);
			EventManager.Instance.PostEvent("mus_cryptLord", EventAction.StopSound);
			EventManager.Instance.PostEvent("mus_fireElf", EventAction.StopSound);
			EventManager.Instance.PostEvent("mus_humanWarrior", EventAction.StopSound);
			EventManager.Instance.PostEvent("mus_mountainOrc", EventAction.StopSound);
			EventManager.Instance.PostEvent("mus_tutorial", EventAction.StopSound);

			ScaleWithCamera gameplayCamera = Camera.main.GetComponent<ScaleWithCamera>();

			gameplayCamera.TriggerOutro();

			TriggerTroopsGameOver();
			TriggerCastlesGameOver();

			// On a win the enemy's remaining towers are blown up, unless the match ended on time,
			// in which case they stay standing.
			if (gameOverState.DidFactionWin(playersFaction)) {
				friendlyCastleHero.Win();
				enemyCastleHero.Lose();

				EventManager.Instance.PostEvent("mus_postgame_victory", EventAction.PlaySound);

				if (!wasTimeout) {
					TriggerAllTowerDestruction(enemyTowers);
				}
			} else if (gameOverState.DidFactionLose(playersFaction)) {
				friendlyCastleHero.Lose();
				enemyCastleHero.Win();

				EventManager.Instance.PostEvent("mus_postgame_lose", EventAction.PlaySound);

				if (!wasTimeout) {
					TriggerAllTowerDestruction(friendlyTowers);
				}
			} else {
				friendlyCastleHero.Win();
				enemyCastleHero.Win();

				EventManager.Instance.PostEvent("mus_postgame_draw", EventAction.PlaySound);
			}

			// Empties the tower lists after they are used above, so the next match starts with
			// none.
			Clear();
		}

		private void TriggerTroopsGameOver() {
			for (var i = 0; i < allAliveTroopViews.Count; i++) {
				allAliveTroopViews[i].GameOver();
			}
		}

		private void TriggerCastlesGameOver() {
			friendlyCastleHero.OnGameOver();
			enemyCastleHero.OnGameOver();
		}

		/// <summary>
		/// Passes the same -1 value that TowerDies and ObstacleDestroyed use, so each tower shows
		/// its destroyed state before Die.
		/// </summary>
		private void TriggerAllTowerDestruction(List<SimTowerView> remainingTowers) {
			for (var i = 0; i < remainingTowers.Count; i++) {
				remainingTowers[i].UpdateViewBasedOnHealth(-1f, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
				remainingTowers[i].Die();
			}
		}

		/// <summary>
		/// Second-player objects go on the right layer and others on the left, so they slide in
		/// with their side's background.
		/// </summary>
		private void AddToBackgroundLayer(Transform child, bool isSecondPlayer) {
			var parentTransform = isSecondPlayer ? rightLayer : leftLayer;
			child.SetParent(parentTransform);
		}

		/// <summary>
		/// Looks the id up in the order tower, troop, obstacle and returns the health fraction from
		/// the first view found; the fraction comes from that view's UpdateHealth. An unknown id
		/// returns 0.
		/// </summary>
		public float CombatantTakesDamage(int id, bool isDamage, int health) {
			SimTowerView towerView = GetView<SimTowerView>(id);
			if (towerView) {
				towerView.Hit();
				float percentage = towerView.UpdateHealth(health);
				towerView.UpdateViewBasedOnHealth(percentage, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
				return percentage;
			}

			SimTroopView troopView = GetView<SimTroopView>(id);
			if (troopView) {
				// Troops play their hit reaction only for real damage. A health change with
				// isDamage false still updates the troop's health but plays no hit reaction.
				if(isDamage) {
					troopView.Hit();
				}

				float percentage = troopView.UpdateHealth(health);
				return percentage;
			}

			SimObstacleView obstacleView = GetView<SimObstacleView>(id);
			if (obstacleView) {
				obstacleView.Hit();

				float percentage = obstacleView.UpdateHealth(health);
				obstacleView.UpdateViewBasedOnHealth(percentage, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
				return percentage;
			}

			// return 0 health since we couldn't find the view
			return 0;
		}

		/// <summary>
		/// Updates the side's alive count and that side's hero, plays the death, and unregisters
		/// the view only once its death animation calls back.
		/// </summary>
		public void TroopDies(int troopId, DeathContext ctx) {
			var troopView = GetView<SimTroopView>(troopId);
			if (troopView == null) {
				return;
			}

			// The hero on the troop's own side: a troop owned by the player gives isEnemy false,
			// which is the friendly hero.
			var castleHero = GetHero(!troopView.IsOwnedByPlayer);
			int aliveTroops = 0;

			if (troopView.IsOwnedByPlayer) {
				heroTroopsAlive--;
				aliveTroops = heroTroopsAlive;
			} else {
				enemyTroopsAlive--;
				aliveTroops = enemyTroopsAlive;
			}

			// A deployed hero returning from the field takes priority over the idle reaction.
			if (troopView.Data.DeployedHero) {
				castleHero.ReturnSelfFromField();
			} else {
				// Idle happens only when this death leaves the side with 0 alive troops. With 2
				// alive the first death leaves 1 and does nothing; the second leaves 0 and idles
				// the hero.
				if (aliveTroops == 0 && castleHero != null) {
					castleHero.Idle();
					EventManager.Instance.PostEvent(castleHero.IdleAudioKey);
				}
			}

			troopView.PlayDeathEffect();

			troopView.Die(() => RemoveView<SimTroopView>(troopId), ctx);
			// Removed from the alive list at once, while the view stays registered until Die calls
			// back, so a game over during the death animation does not send it GameOver.
			allAliveTroopViews.Remove(troopView);
		}

		/// <summary>
		/// Removes the tower from its side's list, makes the other side's hero celebrate and this
		/// side's hero grieve, launches a shield collection effect, then plays the destroyed state.
		/// </summary>
		public void TowerDies(int towerId, Vector3 shieldTargetPosition) {
			const bool kShowCelebrationEffect = true;
			SimTowerView towerView = GetView<SimTowerView>(towerId);

			if (towerView == null) {
				logger.Error("Tower " + towerId + " view is null, not updating tower");
				return;
			}

			RemoveTowerUpgradeEffect(towerId);
			towerView.PlayDeathEffect();

			bool isOwnedByPlayer = towerView.IsOwnedByPlayer;
			if (towerView.IsOwnedByPlayer) {
				friendlyTowers.Remove(towerView);
			} else {
				enemyTowers.Remove(towerView);
			}

			// When the player's tower falls, isOwnedByPlayer == true gives isEnemy true, so the
			// enemy hero celebrates; when an enemy tower falls, the friendly hero celebrates.
			SimCastleView winningHero = GetHero(isOwnedByPlayer == kShowCelebrationEffect);
			if (winningHero != null) {
				winningHero.Celebrate();
				EventManager.Instance.PostEvent(winningHero.DestoryTowerAudioKey);
			}

			SimCastleView losingHero = GetHero(!isOwnedByPlayer);
			if (losingHero != null) {
				losingHero.Grief();
				EventManager.Instance.PostEvent(losingHero.LoseTowerAudioKey);
			}

			ShieldCollection(towerView.transform.position, isOwnedByPlayer, shieldTargetPosition);

			towerView.UpdateViewBasedOnHealth(-1.0f, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
			towerView.Die();
		}

		/// <summary>
		/// Spawns a shield object at the destroyed tower and sends it toward shieldTargetPosition.
		/// </summary>
		private void ShieldCollection(Vector3 towerWorldPosition, bool isOwnedByPlayer, Vector3 shieldTargetPosition) {
			GameObject instanceObject = Instantiate(shieldPrefab);
			instanceObject.transform.position = towerWorldPosition;
			instanceObject.transform.localScale = Vector3.one;
			ShieldCollectionView shieldManager = instanceObject.GetComponent<ShieldCollectionView>();
			shieldManager.BringIn(shieldTargetPosition);
		}

		/// <summary>
		/// Returns a vector of NaN components when the plot is unknown; callers can detect that
		/// with float.IsNaN.
		/// </summary>
		public Vector3 GetPlotPosition(int id) {
			var plotView = GetView<SimPlotView>(id);
			if (plotView == null) {
				Debug.Log("Cannot find plot view for id: " + id);
				return new Vector3(float.NaN, float.NaN, float.NaN);
			}
			return plotView.transform.position;
		}

		/// <summary>
		/// Disables the lane collider and every plot's collider so no more spawn input is received,
		/// then hides the unplaceable-area overlay.
		/// </summary>
		public void SwitchOffSpawning() {
			inputLane.DisableCollider();

			var plotViews = views[typeof(SimPlotView)].Keys;
			// Keys are copied into an array before the loop, so the loop does not enumerate the
			// dictionary's key collection directly.
			var ids = new int[plotViews.Count];
			plotViews.CopyTo(ids, 0);

			for (int i = 0; i < plotViews.Count; i++) {
				int id = ids[i];

				SimPlotView plotView = GetView<SimPlotView>(id);
				plotView.DisableCollider();
			}

			UnspawnableArea.gameObject.SetActive(false);
		}

		/// <summary>
		/// Destroys every targeted spell view still registered and then empties that map in one
		/// step, after the loop, so the dictionary is not changed while it is being enumerated.
		/// </summary>
		public void CleanUpSpells() {
			var spellViews = views[typeof(TargetedSpellView)];

			foreach(KeyValuePair<int, Component> spellView in spellViews) {
				Component view = spellView.Value;

				if (null != view) {
					Destroy(view.gameObject);
				}
			}

			spellViews.Clear();
		}

		/// <summary>
		/// Under either option every registered view is destroyed and its map emptied. The
		/// background layers are destroyed only under All.
		/// </summary>
		public void CleanUpRemainingViews(ViewCleanupOption cleanupOption) {
			if (cleanupOption == ViewCleanupOption.All || cleanupOption == ViewCleanupOption.SimulatedElementsOnly) {
				var viewTypes = views.Keys;
				// The type keys are copied first; the per-type maps are then emptied one by one.
				var viewTypesAsArray = new Type[viewTypes.Count];
				viewTypes.CopyTo(viewTypesAsArray, 0);

				for (var i = 0; i < viewTypesAsArray.Length; i++) {
					CleanUpRemainingViews(views[viewTypesAsArray[i]]);
				}
			}

			if (cleanupOption == ViewCleanupOption.All) {
				// The Unity null checks skip layers that are already destroyed. The fields are
				// reset to null so SetupBackground builds new layers.
				if (rootLayer != null && rootLayer.gameObject != null) {
					Destroy(rootLayer.gameObject);
				}

				if (leftLayer != null && leftLayer.gameObject != null) {
					Destroy(leftLayer.gameObject);
				}

				if (rightLayer != null && rightLayer.gameObject != null) {
					Destroy(rightLayer.gameObject);
				}

				rootLayer = null;
				leftLayer = null;
				rightLayer = null;
			}

			if (cleanupOption == ViewCleanupOption.All || cleanupOption == ViewCleanupOption.SimulatedElementsOnly) {
				foreach (var go in destroyOnCleanup) {
					if (go != null) {
						Destroy(go);
					}
				}

				// Any running particle systems are stopped as well, when a ParticleManager
				// instance exists.
				if (ParticleManager.Instance != null) {
					ParticleManager.Instance.StopAll();
				}
			}
		}

		public void TroopAttackEnded(int troopId) {
			var troopView = GetView<SimTroopView>(troopId);
			if (troopView == null) {
				Debug.Log("Cannot find troop view for id: " + troopId);
				return;
			}
		}

		/// <summary>
		/// Shows an obstacle's destroyed state using the -1 health value; the view stays
		/// registered.
		/// </summary>
		public void ObstacleDestroyed(int obstacleId) {
			var obstacleView = GetView<SimObstacleView>(obstacleId);
			if (obstacleView == null) {
				Debug.Log("Cannot find obstacle view for id: " + obstacleId);
				return;
			}

			obstacleView.UpdateViewBasedOnHealth(-1f, DestructableTowerView.UpdateHealthOptions.UpdateBoth);
		}

		/// <summary>
		/// Starts a troop's attack toward whichever troop, tower or obstacle has victimId. Nothing
		/// happens if the attacker is unknown, and only a debug log is written if the victim has no
		/// view.
		/// </summary>
		public void OnTroopAttackStarted(int troopId, int victimId, SimTroopLite troop) {
			SimTroopView view = GetView<SimTroopView>(troopId);

			if (view == null) {
				Debug.Log("Cannot find troop view for id: " + troopId);
				return;
			}

			Vector3 attackWaypoint = new Vector3();
			Vector3 attackerPosition = new Vector3();

			if (GetWorldPositionForID(victimId, ref attackWaypoint)) {
				// IsAttacking is set at once; DidAttackLastTick is cleared here and set again only
				// when the attack animation calls back.
				view.troop.IsAttacking = true;
				view.troop.DidAttackLastTick = false;

				view.Attack(() => {
					view.troop.DidAttackLastTick = true;
				});

				// A null victimView means the victim is not a troop, which is passed as the first
				// argument of PlayAttackEffect.
				var victimView = GetView<SimTroopView>(victimId);
				// Fills attackerPosition with the attacker's own position. Its return value, true
				// here because the attacker's troop view was found above, is what gets passed on.
				var victimIsSecondPlayer = GetWorldPositionForID(troopId, ref attackerPosition);

				view.PlayAttackEffect(victimView == null, victimIsSecondPlayer, attackerPosition, attackWaypoint, troop.unitData.Radius);
			} else {
				logger.Debug("Failed to start attack on troop with id: " + troopId);
			}
		}

		/// <summary>
		/// The emitter for troopId must be a SimCastleView; otherwise only a warning is logged. The
		/// target transform is null when the victim has no view.
		/// </summary>
		public void OnCastleAttackStarted(int troopId, int victimID) {
			var castleView = GetEmitterView(troopId) as SimCastleView;
			if (castleView != null) {
				Transform targetTransform = GetCombatantHitLocation(victimID);
				castleView.StartCastleAttackAnimation(victimID, targetTransform);
			} else {
				logger.WarnFormat("Received CastleAttackStarted message, but the castle view has not been found: id={0}, victimId={1}", troopId, victimID);
			}
		}

		/// <summary>
		/// Unregisters the view before destroying its GameObject; an unknown id does nothing.
		/// </summary>
		public void RemoveAndDestroyView<T>(int id) where T : Component {
			T view = GetView<T>(id);
			if (view == null) {
				return;
			}

			RemoveView<T>(id);
			Destroy(view.gameObject);
		}

		/// <summary>
		/// The boost effect style depends on whether the troop belongs to the local player's
		/// faction; the troop is then sent Move(true).
		/// </summary>
		public void ShowSpeedBoostEffect(int troopId, Faction playersFaction) {
			var troopView = GetView<SimTroopView>(troopId);
			var wasCastByOurPlayer = troopView.troop.Faction == playersFaction;
			troopView.ShowSpeedBoostEffect(wasCastByOurPlayer);
			troopView.Move(true);
		}

		/// <summary>
		/// Move(true) is sent again only when the troop is moving at the time.
		/// </summary>
		public void DisabeSpeedBoostEffect(int troopId) {
			var troopView = GetView<SimTroopView>(troopId);
			troopView.DisableSpeedBoostEffect();

			if (troopView.IsMoving()) {
				troopView.Move(true);
			}
		}

		public void ShowDamageBoostEffect(int troopId) {
			var troopView = GetView<SimTroopView>(troopId);
			troopView.ShowDamageBoostEffect();
		}

		public void DisableDamageBoostEffect(int troopId) {
			var troopView = GetView<SimTroopView>(troopId);
			troopView.DisableDamageBoostEffect();
		}

		/// <summary>
		/// Shows the overlay for this placement rule, player faction and spawn rules.
		/// </summary>
		public void VisualiseValidSpawnArea(SpawnRulesData.PlacementType placementRule, Faction playerFaction, SpawnRules spawnRules) {
			UnspawnableArea.gameObject.SetActive(true);
			UnspawnableArea.Show(placementRule, playerFaction, spawnRules);
		}

		/// <summary>
		/// Each handler is removed before it is added, so calling this again with the same
		/// delegates does not subscribe them twice. Removing a delegate that is not subscribed has
		/// no effect.
		/// </summary>
		public void SetUpLane(Action<Vector3> onLaneSelected, Action<Vector3, int, UnitSelectionButton.AbilityType> onLaneDraggedOnto, Action<Lane, UnityEngine.EventSystems.PointerEventData> onLaneInitialTouch) {
			inputLane.onSelected -= onLaneSelected;
			inputLane.onDraggedOnto -= onLaneDraggedOnto;
			inputLane.onLaneInitialTouch -= onLaneInitialTouch;
			inputLane.onSelected += onLaneSelected;
			inputLane.onDraggedOnto += onLaneDraggedOnto;
			inputLane.onLaneInitialTouch += onLaneInitialTouch;
		}

		// Introduce random variation in troop spawn animation.
		private IEnumerator ScheduleDropInAnimation(float spawnVariationSeconds, Animator viewDropInAnimator, SimTroopView view) {
			// The 3D model stays hidden during the random wait so it does not appear before its
			// drop-in.
			view.container3D.gameObject.SetActive(false);
			// Random.Range(0f, 1f) gives a uniform factor; with 0.25 seconds and a roll of 0.4 the
			// wait is 0.1 seconds.
			float waitTime = spawnVariationSeconds * Random.Range(0f, 1f); // Uniform distribution
			yield return new WaitForSeconds(waitTime);
			// The view or animator may have been destroyed during the wait; Unity's null check
			// then skips the reveal.
			if (view != null && viewDropInAnimator != null) {
				view.container3D.gameObject.SetActive(true);
				viewDropInAnimator.SetTrigger("DropIn");
			}
		}

		/// <summary>
		/// Builds a troop from its Resources prefab, attaches its team-coloured 3D model, starts
		/// its intro or spawn motion, registers it under id, links it to its source tower, and
		/// updates the hero and alive counters.
		/// </summary>
		public SimTroopView SpawnTroop(int id, SimTroopLite troop, Faction playerFaction, bool mine, GridVector position, UnitData troopData, int level, int sourceId, ClientState state, Transform cameraTransform, ScaleWithCamera gameplayCamera) {
			var prefab = "UnitPrefabs/" + troopData.Name;
			var prefabAsset = Resources.Load<GameObject>(prefab);
			GameObject instanceObject = Instantiate(prefabAsset);
			var view = instanceObject.GetComponent<SimTroopView>();

			// Grid positions are mirrored into world space for Player2, so the same grid point
			// lands on the matching spot on that player's side.
			var worldPosition = MapHelper.GridToWorldPosition(position, playerFaction == Faction.Player2);
			view.Init(troopData, troop, level, worldPosition, mine, cameraTransform, this);

			// 3D Models
			bool troopHasView = !string.IsNullOrEmpty(troopData.ViewPrefab);
			if (troopHasView) {
				string resolution = "HD";
				// Friendly troops use the Blue model and enemy troops the Red one, so a troop
				// whose ViewPrefab is X loads Assets/Art/Units/HD/Prefabs/Blue-X.prefab when it is
				// ours.
				string assetPath = $"Assets/Art/Units/{resolution}/Prefabs/{(mine ? "Blue" : "Red")}-{troopData.ViewPrefab}.prefab";

				GameObject viewPrefabObject = AssetLoader.Instance.Instantiate(assetPath);

				if (viewPrefabObject != null) {
					view.AttachView(viewPrefabObject.transform, defaultUnitSpriteMaterial);

					// Introduce random variation in troop spawn animation.
					var viewDropInAnimator = view.GetComponent<Animator>();
					// The random drop-in is used only for troops placed directly (sourceId 0) that
					// are not deployed heroes; tower-spawned troops use the spawn animation
					// started by SetTroopSpawnSource.
					if (viewDropInAnimator != null && sourceId == 0 && !troopData.DeployedHero) {
						StartCoroutine(ScheduleDropInAnimation(spawnVariationSeconds, viewDropInAnimator, view));
					}
				} else {
					logger.ErrorFormat("Failed to load asset at path: {0}", assetPath);
				}
			} else if (view.set != SimTroopView.ModelSet.CastleCreeps) {
				logger.Error(troopData.Name + " does not have a view.");
			}

			view.UpdateView(!mine, gameplayCamera);

			// With a custom intro the spawn Move waits until the intro animation finishes; without
			// one, Spawn runs right away. Either way this happens only when the spawn action is
			// Move.
			if (view.troop.HasCustomIntroAnimation) {
				view.PlayCustomAnimation(view.troop.unitData.IntroAnimation, () => {
					// The Move() request is handled first-come-first-serve.
					// If the troop was logically moved to SimState.WALK during the intro animation,

					if (troopData.SpawnAction == CombatantData.ActionType.Move) {
						view.Move(false, true);
					}
				});
			} else {
				if (troopData.SpawnAction == CombatantData.ActionType.Move) {
					view.Spawn();
				}
			}

			logger.DebugFormat("Added Troop {0} with ID {1}", name, id);
			this.AddView<SimTroopView>(id, view);

			// InitialTimeDelay is in milliseconds, so 1500 becomes 1.5 seconds.
			float spawnDuration = troopData.InitialTimeDelay / 1000f; // ms to sec
			SetTroopSpawnSource(view, sourceId, spawnDuration);

			// The troop's own side's hero: mine gives isEnemy false.
			SimCastleView castleHero = GetHero(!mine);

			// Do not call the hero to cast flutter animation
			// if the unit is spawned by an action other than castle (e.g. Summon Spell)
			if (troopData.DeployedHero) {
				castleHero.DeploySelfToField();

			} else if (castleHero != null && views[typeof(SummonSpellView)].Count == 0 && state.IsHeroPowerAvailable) {
				castleHero.Point(position.y);

				EventManager.Instance.PostEvent(castleHero.PlaceUnitKey);
			}

			if (view.IsOwnedByPlayer) {
				++heroTroopsAlive;
			} else {
				++enemyTroopsAlive;
			}

			allAliveTroopViews.Add(view);

			return view;
		}

		/// <summary>
		/// sourceId 0 means the troop was not spawned by a tower. An unknown tower id is skipped as
		/// well, leaving the troop without a spawn source or spawn animation.
		/// </summary>
		private void SetTroopSpawnSource(SimTroopView view, int sourceId, float spawnDuration) {
			if (sourceId == 0) {
				return;
			}

			var towerView = GetView<SimTowerView>(sourceId);
			if (towerView == null) {
				return;
			}

			towerView.RegisterSpawnTroop(view);
			view.SpawnSource = towerView.TroopSpawnRoot;
			view.BeginSpawnAnimation(spawnDuration);
		}

		/// <summary>
		/// Instantiates the tower skin from Resources, records it on its side's list, places it,
		/// attaches an optional 3D model, registers it and moves it onto its side's layer.
		/// </summary>
		public SimTowerView SpawnTower(Faction towerFaction, GridVector towerPosition,
			int towerId, int plotId, TowerData towerData, int level, bool isTowerOwnedByPlayer, bool isSecondPlayer, string skin) {
			// Decide whether the tower will use the tower view, troop view, or both.
			bool towerHasView = !string.IsNullOrEmpty(towerData.ViewPrefab3D);

			// Load tower structure view
			string prefab = "TowerPrefabs/" + skin;

			var prefabAsset = Resources.Load<GameObject>(prefab);
			GameObject instanceObject = Instantiate(prefabAsset);
			var view = instanceObject.GetComponent<SimTowerView>();
			view.TowerId = towerId;
			view.IsOwnedByPlayer = isTowerOwnedByPlayer;

			if (view.IsOwnedByPlayer) {
				friendlyTowers.Add(view);
			} else {
				enemyTowers.Add(view);
			}

			view.Faction = towerFaction;

			Vector3 position = MapHelper.GridToWorldPosition(towerPosition, isSecondPlayer);
			instanceObject.transform.position = position;
			view.Init(towerData, level);

			if (towerHasView) {
				string towerViewAssetPath = "Assets/Art/Realtime/Towers/Prefabs/"+ towerData.ViewPrefab3D +".prefab";
				GameObject viewPrefabObject = AssetLoader.Instance.Instantiate(towerViewAssetPath);

				if (viewPrefabObject != null) {
					view.AttachView3D(viewPrefabObject.transform, isTowerOwnedByPlayer);
				} else {
					logger.Error(towerViewAssetPath + " is not in the prefab cache.");
				}
			}

			view.BuildTowerView(isTowerOwnedByPlayer, defaultUnitSpriteMaterial);
			this.AddView<SimTowerView>(towerId, view);
			// Enemy-owned towers go on the right layer and the player's towers on the left.
			AddToBackgroundLayer(view.transform, !isTowerOwnedByPlayer);

			// Renderers still at sortingOrder 0 get a depth from the tower's world height;
			// renderers with any other order keep it.
			int spriteDepth = MapHelper.GetSortOrderForHeight(view.transform.position.y);

			Renderer[] renderers = view.GetComponentsInChildren<Renderer>();
			for (int rendererIndex = 0; rendererIndex < renderers.Length; ++rendererIndex) {
				if (renderers[rendererIndex].sortingOrder == 0) {
					renderers[rendererIndex].sortingOrder = spriteDepth;
				}
			}

			return view;
		}

		/// <summary>
		/// Duration arrives in simulation ticks and is turned into seconds as ticks ×
		/// TimeDeltaMillis / 1000; for example, 50 ticks at 20 ms per tick would last 1 second.
		/// Nothing is shown when the effect prefab cannot be created.
		/// </summary>
		public void ShowGroundEffect(bool isPlayer2, GridVector position, GridVector radius, int effectDuration, string effectName) {
			//make sure are prefab exists
			DrawDebugCircle(isPlayer2, position, radius, (ActionCommandQueue.TimeDeltaMillis * effectDuration)/1000f);
			var effect = GetSpellEffectPrefab(effectName);

			if (effect != null) {
				Vector3 worldPosition = MapHelper.GridToWorldPosition(position, isPlayer2);
				// z 19 puts the effect in front of the backgrounds at 19.9 and 20.
				worldPosition.z = 19f;

				Vector3 worldRadius = MapHelper.GridToWorld(radius);
				GroundEffectSpell groundSpell = effect.GetComponent<GroundEffectSpell>();
				ParticleSizerScript sizerScript = effect.GetComponent<ParticleSizerScript>();
				Vector3 particleSize;
				if (sizerScript != null) {
					// With a sizer script the scale is the grid radius over the sizer's width and
					// height; for example, a radius of 100 on a sizer 50 wide scales x by 2.
					particleSize = new Vector3((radius.x / sizerScript.Width), (radius.y / sizerScript.Height), 1.0f);
				} else {
					logger.Error("Could not find particle sizer script on ground effect");
					particleSize = new Vector3(worldRadius.x / 2.1f * groundSpell.ScaleFactor, worldRadius.y / 1.7f * groundSpell.ScaleFactor, 1.0f);
				}

				ParticleSystemGroup group = UnitySingleton<ParticleManager>.Instance.SetupSystemGroup(effect, null, worldPosition, particleSize);
				// -32099 sorts just above the backgrounds at -32102.
				group.SetSortingOrder(-32099);
				// The group is stopped after the same tick-based duration in seconds.
				group.Stop(effectDuration * ActionCommandQueue.TimeDeltaMillis/1000f, true);

				groundSpell.triggerExecutedSFX();
			}
		}

		/// <summary>
		/// Builds the effect at the origin and returns its GameObject so the caller can move it;
		/// returns null when the effect name is empty or the prefab cannot be created.
		/// </summary>
		public GameObject ShowGroundFollowEffect(GridVector radius, string effectName)
		{
			var effect = GetSpellEffectPrefab(effectName);

			if (effect != null) {
				Vector3 worldRadius = MapHelper.GridToWorld(radius);
				GroundEffectSpell groundSpell = effect.GetComponent<GroundEffectSpell>();
				ParticleSizerScript sizerScript = effect.GetComponent<ParticleSizerScript>();
				Vector3 particleSize;
				if (sizerScript != null) {
					// With a sizer script the z scale uses the same ratio as y.
					particleSize = new Vector3((radius.x / sizerScript.Width), (radius.y / sizerScript.Height), (radius.y / sizerScript.Height));
				} else {
					logger.Error("Could not find particle sizer script on ground effect");
					particleSize = new Vector3(worldRadius.x / 2.1f * groundSpell.ScaleFactor, worldRadius.y / 1.7f * groundSpell.ScaleFactor, 1.0f);
				}

				groundSpell.triggerHitSFX();

				var group = UnitySingleton<ParticleManager>.Instance.SetupSystemGroup(effect, null, Vector3.zero, particleSize);
				group.SetSortingOrder(-32099);

				return group.gameObject;
			}
			return null;
		}

		/// <summary>
		/// Creates the spell's effect at the target, fills in timing and positions, hooks up the
		/// caster hero's bone for the FireArrows, Boomerang and Payload types, and registers the
		/// view under spellId. Returns null when no effect could be created.
		/// </summary>
		public TargetedSpellView CastTargetedSpell(int spellId, GridVector originPosition, GridVector targetPosition, Faction faction, GridVector effectRadius, bool isSecondPlayer, SpellProjectileType projectileType, long timeToImpact, TimeSpan serverClientDelta, float chargeDuration, Faction playersFaction, string spellProjectileAssetName, ScaleWithCamera camera, SpawnRules spawnRules) {
			DrawDebugCircle(isSecondPlayer, targetPosition, effectRadius, 10);
			var spellEffect = GetSpellEffectPrefab(spellProjectileAssetName);
			TargetedSpellView targetedSpellView = null;

			if (spellEffect != null) {

				spellEffect.transform.position = MapHelper.GridToWorldPosition(targetPosition, isSecondPlayer);

				// The caster is the enemy hero when the spell's faction differs from the local
				// player's.
				SimCastleView caster = GetHero(faction != playersFaction);

				if (projectileType == SpellProjectileType.FireArrows) {
					caster.HeroAbilityPlayed();

					targetedSpellView = spellEffect.GetComponent<FireArrowSpellView>();
					var bowBone = caster.GetHeroData().ProjectileSpawnBone;
					(targetedSpellView as FireArrowSpellView).Bow = caster.GetBoneOnHero(bowBone);
					EventManager.Instance.PostEvent(caster.AbilityAudioKey);
				} else if (projectileType == SpellProjectileType.Boomerang) {
					targetedSpellView = spellEffect.GetComponent<BoomerangSpellView>();
					var bowBone = caster.GetHeroData().ProjectileSpawnBone;
					(targetedSpellView as BoomerangSpellView).Weapon = caster.GetBoneOnHero(bowBone).transform;
					EventManager.Instance.PostEvent(caster.AbilityAudioKey);
				} else { //TargetedSpellView is base class, Fireball subclasses it
					targetedSpellView = spellEffect.GetComponent<TargetedSpellView>();
				}

				targetedSpellView.Id = spellId;
				targetedSpellView.TargetSimulationPosition = targetPosition;
				targetedSpellView.OriginSimulationPosition = originPosition;
				targetedSpellView.TimeToImpactMillis = timeToImpact;
				// TriggerTime is the current UTC time shifted by the server-client offset.
				targetedSpellView.TriggerTime = DateTime.UtcNow + serverClientDelta;
				targetedSpellView.ServerClientDelta = serverClientDelta;
				targetedSpellView.ProjectileType = projectileType;

				Vector3 spellOriginPosition = MapHelper.GridToWorldPosition(originPosition, isSecondPlayer);

				// Payload spells play the hero's Ability animation and launch the fireball from
				// the hero's projectile bone; this needs the view to be a FireballSpellView.
				if (projectileType == SpellProjectileType.Payload) {
					TriggerHeroAnimation(faction != playersFaction, "Ability");
					var bowBone = caster.GetHeroData().ProjectileSpawnBone;
					Transform spawnTransform = caster.GetBoneOnHero(bowBone).transform;
					var fireballST = targetedSpellView as FireballSpellView;
					fireballST.OriginTransform = spawnTransform;
					EventManager.Instance.PostEvent(caster.AbilityAudioKey);
				}

				targetedSpellView.OriginWorldPosition = spellOriginPosition;
				targetedSpellView.DestinationPosition = MapHelper.GridToWorldPosition(targetPosition, isSecondPlayer);
				targetedSpellView.ImpactRadius = MapHelper.GridToWorld(effectRadius);
				targetedSpellView.ChargeDuration = chargeDuration;
				// When the spell ends, OnSpellEffectEnded schedules the view's removal after the
				// wait it reports.
				targetedSpellView.onEffectEnded += OnSpellEffectEnded;
				targetedSpellView.Init(camera, faction, spawnRules);

				// Registering under an id that is already in use destroys the old view's
				// GameObject first.
				this.AddView<TargetedSpellView>(spellId, targetedSpellView);
			}
			return targetedSpellView;
		}

		/// <summary>
		/// Returns null for a null or empty name; otherwise instantiates
		/// Assets/Prefabs/Spells/&lt;name&gt;.prefab through AssetLoader.
		/// </summary>
		private GameObject GetSpellEffectPrefab(string effectAssetName) {
			if (string.IsNullOrEmpty(effectAssetName)) {
				return null;
			}
			var assetName = string.Format("Assets/Prefabs/Spells/{0}.prefab", effectAssetName);
			var instantiableObject = AssetLoader.Instance.Instantiate(assetName);
			return instantiableObject;
		}

		/// <summary>
		/// Fires the impact of a registered spell; returns null when the id is unknown.
		/// </summary>
		public TargetedSpellView ApplyTargetedSpell(int id) {
			TargetedSpellView view = GetView<TargetedSpellView>(id);
			if (view == null) {
				return null;
			}

			view.TriggerEffect();
			return view;
		}

		/// <summary>
		/// Full cleanup when this component is destroyed, so views and layers do not outlive it.
		/// </summary>
		void OnDestroy() {
			CleanUpRemainingViews(ViewCleanupOption.All);
		}

		public void MissilePrelaunch(int combatantId, GridVector initialPosition, GridVector missileTargetPosition, int targetId, Faction playerFaction) {
		}

		/// <summary>
		/// Plays the tower's spawn animation; unknown tower ids are ignored.
		/// </summary>
		public void OnTowerSpawnsTroops(int towerId) {
			var towerView = GetView<SimTowerView>(towerId);
			if (towerView != null) {
				towerView.PlaySpawnTroop();
			}
		}

		/// <summary>
		/// An id counts as alive while it is still registered as a tower, troop or obstacle. A
		/// dying troop stays registered until its death animation calls back.
		/// </summary>
		private bool IsCombatantViewAlive(int id) {
			SimTowerView towerView = GetView<SimTowerView>(id);
			if (towerView != null) {
				return true;
			}

			SimTroopView troopView = GetView<SimTroopView>(id);
			if (troopView != null) {
				return true;
			}

			SimObstacleView obstacleView = GetView<SimObstacleView>(id);
			if (obstacleView != null) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Prefers tower, then troop, then obstacle; returns null when none is registered.
		/// TryGetEmitterView checks troop first, which matters only if the same id is in more than
		/// one map.
		/// </summary>
		private SimEmitterView GetEmitterView(int id) {
			SimTowerView towerView = GetView<SimTowerView>(id);
			SimTroopView troopView = GetView<SimTroopView>(id);
			SimObstacleView obstacleView = GetView<SimObstacleView>(id);

			if (towerView != null) {
				return towerView;
			} else if (troopView != null) {
				return troopView;
			} else {
				return obstacleView;
			}
		}

		private Transform GetCombatantHitLocation(int id) {
			SimEmitterView view = GetEmitterView(id);
			if (view == null) {
				return null;
			}
			return view.HitPosition;
		}

		/// <summary>
		/// Starts the attacker's animation, waits launchMillis, then fires a missile at a ground
		/// point or at the target's hit position. It stops early if the attacker has gone.
		/// </summary>
		IEnumerator SpawnMissileAfterDelay(string missileName, int combatantId, int targetId, float launchMillis, float impactMillis, GridVector targetPosition, bool isPlayer2) {
			SimEmitterView combatantView = GetEmitterView(combatantId);
			if (combatantView != null) {
				Transform targetHitTransform = GetCombatantHitLocation(targetId);
				combatantView.StartAttackAnimation(targetId, targetHitTransform);

				// launchMillis is in milliseconds; 300 waits 0.3 seconds.
				yield return new WaitForSeconds(launchMillis / 1000);
				if (!IsCombatantViewAlive(combatantId)) {
					yield break;
				}

				//if no id exists then just target the simulations targetPosition
				if (targetId == 0) {
					Vector3 worldTargetPosition = MapHelper.GridToWorldPosition(targetPosition, isPlayer2);
					Vector3 worldLaunchPosition = combatantView.GetMissileLaunchPosition(worldTargetPosition);
					PositionRef missileTargetRef = new PositionRef(null, () => {
						return worldTargetPosition;
					});

					CombatantData combatantData = combatantView.GetData();
					// The area of effect always comes from the first entry of LevelData; without
					// combatant data it is zero.
					Vector3 missileAoe = combatantData == null ? Vector3.zero : MapHelper.GridToWorld(combatantData.LevelData[0].CombatMissileData.AoeRangeEllipse);

					SimMissileView missileView = InstantiateMissile(missileName);

					missileView.Init(worldLaunchPosition, false, missileTargetRef, impactMillis, missileAoe);
					combatantView.PlayAttackAudio();
				} else if (IsCombatantViewAlive(targetId)) {
					Vector3 victimWorldPosition = new Vector3();
					GetWorldPositionForID(targetId, ref victimWorldPosition);

					SimEmitterView victimView = GetEmitterView(targetId);
					bool isVictimTower = victimView.IsTower();
					// The hit position is a reference the missile reads as it flies, so it can
					// follow a moving target.
					PositionRef victimPositionRef = victimView.GetMissileHitPosition();

					Vector3 missileLaunchPosition = combatantView.GetMissileLaunchPosition(victimPositionRef.Get());

					CombatantData combatantData = combatantView.GetData();
					Vector3 missileAoe = combatantData == null ? Vector3.zero : MapHelper.GridToWorld(combatantData.LevelData[0].CombatMissileData.AoeRangeEllipse);

					SimMissileView missileView = InstantiateMissile(missileName);
					missileView.Init(missileLaunchPosition, isVictimTower, victimPositionRef, impactMillis, missileAoe);
					combatantView.PlayAttackAudio();
				}
			}
		}

		/// <summary>
		/// Runs the delayed launch as a coroutine on this component, so it stops if this object is
		/// destroyed.
		/// </summary>
		public void SpawnMissile(string missileName, int combatantId, int targetId, float launchMillis, float impactMillis, GridVector targetPosition, bool isPlayer2) {
			StartCoroutine(SpawnMissileAfterDelay(missileName, combatantId, targetId, launchMillis, impactMillis, targetPosition, isPlayer2));
		}


		public void DrawLine(SimCombatant from, SimCombatant to) {
			Vector3 toWorldPos = new Vector3();
			if (!GetWorldPositionForID(to.id, ref toWorldPos)) {
				return;
			}
		}

		/// <summary>
		/// Plays the troop's cast animation; unknown ids are ignored.
		/// </summary>
		public void ShowFreezeSpellCast(int combatantId) {
			var troopView = GetView<SimTroopView>(combatantId);
			if (troopView == null) {
				return;
			}

			troopView.Cast();
		}

		/// <summary>
		/// Builds an obstacle from its per-side prefab, or an empty object if it has none. When the
		/// object is a castle with a hero, it stores that hero for its side, loads the hero's
		/// team-coloured model and sets render order. Returns the castle view, or null for plain
		/// obstacles.
		/// </summary>
		public SimObstacleView SpawnObstacle(int viewId, SimObstacleLite obstacle, Vector3 worldPosition, bool isSecondPlayer, ObstacleData data, int level, int myHero, int enemyHero, IDesignDataLite designData, bool isOwnedByPlayer) {
			// Second-player obstacles use the enemy variant of the prefab.
			var prefab = isSecondPlayer ? data.EnemyView : data.FriendView;
			GameObject instanceObject = null;
			if (string.IsNullOrEmpty(prefab)) {
				instanceObject = new GameObject("Non-view obstacle");
			} else {
				var prefabAsset = Resources.Load<GameObject>("LevelParts/" + prefab);
				instanceObject = Instantiate(prefabAsset);
			}

			instanceObject.transform.position = worldPosition;
			SimCastleView castle = instanceObject.GetComponent<SimCastleView>();
			if (castle != null) {
				castle.Init(data, obstacle, level, isOwnedByPlayer);
				castle.Size = new Vector3(DEPTH_SCALE, DEPTH_SCALE, DEPTH_SCALE);
			}

			var heroView = instanceObject.GetComponent<ICastleHero>();
			if (heroView != null) {
				// The hero's IsSecondPlayer decides its side: second-player heroes become the
				// enemy hero, use the Red model and load enemyHero; all others become the friendly
				// hero and load myHero.
				string teamColorName = "Blue";

				var heroToLoad = myHero;
				if (heroView.IsSecondPlayer) {
					enemyCastleHero = heroView;
					teamColorName = "Red";
					heroToLoad = enemyHero;
				} else {
					friendlyCastleHero = heroView;
				}

				// Selects the hero whose Id matches; FirstOrDefault yields null when none does.
				HeroData heroToSelect = designData.AllHeroes.FirstOrDefault(x => x.Id == heroToLoad);

				string heroViewAssetPath = $"Assets/Art/Realtime/Heroes/Prefabs/{teamColorName}-{heroToSelect.ViewPrefab}-Castle.prefab";

				GameObject heroHolder = AssetLoader.Instance.Instantiate(heroViewAssetPath);
				if (heroHolder != null) {
					castle.AttachHeroView(heroHolder, heroToSelect, data);
				} else {
					logger.Error(heroViewAssetPath + " was not preloaded. Skipping view loading");
				}

				AddToBackgroundLayer(castle.transform, heroView.IsSecondPlayer);
				castle.BuildTowerView(isOwnedByPlayer, defaultUnitSpriteMaterial);

				// As in SpawnTower, renderers still at sortingOrder 0 get a height-based order.
				int spriteDepth = MapHelper.GetSortOrderForHeight(castle.transform.position.y);

				Renderer[] renderers = castle.GetComponentsInChildren<Renderer>();
				for (int rendererIndex = 0; rendererIndex < renderers.Length; ++rendererIndex) {
					if (renderers[rendererIndex].sortingOrder == 0) {
						renderers[rendererIndex].sortingOrder = spriteDepth;
					}
				}
			}

			// Obstacles are registered only when the object carries a SimObstacleView.
			SimObstacleView obstacleView = instanceObject.GetComponent<SimObstacleView>();
			if (obstacleView != null) {
				this.AddView<SimObstacleView>(viewId, obstacleView);
			}

			if (castle == null) {
				return null;
			}
			return castle;
		}

		/// <summary>
		/// Forwards the animation id to the side's hero; with no hero for that side, an error is
		/// logged and nothing plays.
		/// </summary>
		public void TriggerHeroAnimation(bool isEnemy, string animationId) {
			ICastleHero hero = GetCastleHero(isEnemy);
			if (hero == null) {
				logger.ErrorFormat("failed to trigger hero animation (animation ID: {0}). Hero from GetCastleHero() was null.", animationId);
				return;
			}
			logger.Info("Playing animation: " + animationId);
			hero.FromServer(animationId);
		}

		/// <summary>
		/// Spawns the summon effect for the side's hero and registers it under id. While any summon
		/// view is registered, SpawnTroop skips the hero's point animation. Nothing happens if that
		/// hero is not a SimCastleView.
		/// </summary>
		public void OnSummonSpellCast(int id, bool isEnemy, int ticks, GridVector position, bool isSecondPlayer) {
			var hero = GetCastleHero(isEnemy) as SimCastleView;
			if (hero != null) {
				hero.HeroAbilityPlayed();
				var spell = Instantiate(SummonSpellEffectPrefab);
				var summonSpellView = spell.GetComponent<SummonSpellView>();
				summonSpellView.Id = id;
				// Ticks become seconds as ticks × TimeDeltaMillis / 1000.
				summonSpellView.TimeRemaining = ticks * ActionCommandQueue.TimeDeltaMillis / 1000f;
				summonSpellView.Position = position;
				summonSpellView.IsSecondPlayer = isSecondPlayer;

				// OnSummonSpellEnded unregisters and destroys the view when the effect ends.
				summonSpellView.onEffectEnded += OnSummonSpellEnded;
				summonSpellView.Init();

				EventManager.Instance.PostEvent(hero.AbilityAudioKey);

				this.AddView<SummonSpellView>(id, summonSpellView);
			}
		}

		// View helpers

		public T GetView<T>(int id) where T : Component {
			if (views.ContainsKey(typeof(T))) {
				Dictionary<int, Component> viewsOfType = views[typeof(T)];
				if (viewsOfType.ContainsKey(id)) {
					return viewsOfType[id] as T;
				}
			}
			return null;
		}

		public SimEmitterView TryGetEmitterView(int id) {
			SimEmitterView view = GetView<SimTroopView>(id);
			if (view != null) {
				return view;
			}

			view = GetView<SimTowerView>(id);
			if (view != null) {
				return view;
			}

			view = GetView<SimObstacleView>(id);
			if (view != null) {
				return view;
			}

			return null;
		}

		/// <summary>
		/// A view stored under an id already in use replaces the old one, and the old view's
		/// GameObject is destroyed. Types not registered in Awake are ignored.
		/// </summary>
		private void AddView<T>(int id, T view) where T : Component {
			if (views.ContainsKey(typeof(T))) {
				if (views[typeof(T)].ContainsKey(id)) {
					logger.Info("AddView(): not null, already added, id: " + id);
					Destroy(views[typeof(T)][id].gameObject);
				}
				views[typeof(T)][id] = view;
			}
		}

		/// <summary>
		/// Only unregisters; the GameObject is left to the caller.
		/// </summary>
		private void RemoveView<T>(int id) where T : Component {
			if (views.ContainsKey(typeof(T))) {
				views[typeof(T)].Remove(id);
			}
		}

		private ICastleHero GetCastleHero(bool isEnemy) {
			return isEnemy ? enemyCastleHero : friendlyCastleHero;
		}

		/// <summary>
		/// Destroys each view whose object still exists, then removes every key, leaving the map
		/// empty. Keys are copied first because the map is changed inside the loop.
		/// </summary>
		private void CleanUpRemainingViews<T>(Dictionary<int, T> views) where T : Component {
			var viewKeys = views.Keys;
			var keys = new int[viewKeys.Count];
			viewKeys.CopyTo(keys, 0);

			for (int i = 0; i < keys.Length; i++) {
				if (views[keys[i]] != null)
				{
					if (views[keys[i]].gameObject != null)
					{
						Destroy(views[keys[i]].gameObject);
					}
				}

				views.Remove(keys[i]);
			}
		}


		/// <summary>
		/// Builds a world point at grid column enemyWallPosition on row y, mirrored for the second
		/// player.
		/// </summary>
		private Vector3 GetDefaultUnitFacingTarget(int y, bool isSecondPlayer, int enemyWallPosition) {
			var target = MapHelper.GridToWorldPosition(new GridVector(enemyWallPosition, y), isSecondPlayer);
			return target;
		}

		/// <summary>
		/// Waits the time reported by the spell, then unregisters and destroys it by its Id.
		/// </summary>
		private IEnumerator DestroyView(TargetedSpellView view, float waitTimeSeconds) {
			yield return new WaitForSeconds(waitTimeSeconds);
			RemoveAndDestroyView<TargetedSpellView>(view.Id);
		}

		private void OnSpellEffectEnded(TargetedSpellView view, float waitTimeSeconds) {
			StartCoroutine(DestroyView(view, waitTimeSeconds));
		}

		private void OnSummonSpellEnded(SummonSpellView view) {
			RemoveAndDestroyView<SummonSpellView>(view.Id);
		}

		/// <summary>
		/// Draws an ellipse with separate x and y radii as 100 line segments. 101 points spaced
		/// 2π/100 apart, 3.6 degrees each, start and end at angle 0 so the ellipse closes.
		/// </summary>
		private void DrawDebugCircle(bool isOtherPlayer, GridVector simPos, GridVector simRadius, float effectDurationSeconds) {
			Vector3 position = MapHelper.GridToWorldPosition(simPos, isOtherPlayer);
			Vector3 radius = MapHelper.GridToWorld(new Vector3(simRadius.x, simRadius.y));

			float theta = 0f;
			int segments = 101;
			float x = radius.x * Mathf.Cos(theta);
			float y = radius.y * Mathf.Sin(theta);
			for (int i = 1; i < segments; ++i) {
				theta += (2.0f * Mathf.PI) / (segments - 1);
				float xTemp = radius.x * Mathf.Cos(theta);
				float yTemp = radius.y * Mathf.Sin(theta);

				Vector3 v1 = new Vector3(xTemp + position.x, yTemp + position.y, 0);
				Vector3 v2 = new Vector3(x + position.x, y + position.y, 0);
				Debug.DrawLine(v1, v2, Color.black, effectDurationSeconds);

				x = xTemp;
				y = yTemp;
			}
		}

		/// <summary>
		/// Fills position from the first registered troop, tower or obstacle with this id and
		/// returns true; returns false and leaves position unchanged otherwise.
		/// </summary>
		private bool GetWorldPositionForID(int id, ref Vector3 position) {
			SimTroopView troopView = GetView<SimTroopView>(id);
			if (troopView != null) {
				position = troopView.transform.position;
				return true;
			}

			SimTowerView towerView = GetView<SimTowerView>(id);
			if (towerView != null) {
				position = towerView.transform.position;
				return true;
			}

			SimObstacleView obstacleView = GetView<SimObstacleView>(id);
			if (obstacleView != null) {
				position = obstacleView.transform.position;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Loads the prefab once per path and reuses it from the cache. A failed load is not
		/// cached, so it is tried again next time, and the method returns null.
		/// </summary>
		private SimMissileView InstantiateMissile(string missileName) {
			string assetPath = MISSILE_ASSET_PATH + missileName;

			GameObject missilePrefab = null;

			if (!missilePrefabCache.TryGetValue(assetPath, out missilePrefab)) {
				missilePrefab = Resources.Load<GameObject>(assetPath);

				if (missilePrefab == null) {
					logger.Error("Failed to load prefab for missiles: " + assetPath);
					return null;
				}

				missilePrefabCache[assetPath] = missilePrefab;
			}

			GameObject instance = Instantiate(missilePrefab);

			SimMissileView simMissileView = instance.GetComponent<SimMissileView>();
			return simMissileView;
		}

		public void ActivateTower(int towerId) {
			SimTowerView towerView = GetView<SimTowerView>(towerId);
			if (towerView != null) {
				towerView.Activate();
			}
		}

		/// <summary>
		/// Looks the castle up in the obstacle map, as castles are registered there by
		/// SpawnObstacle.
		/// </summary>
		public void ActivateCastle(int castleId) {
			SimObstacleView castleView = GetView<SimObstacleView>(castleId);
			if (castleView != null) {
				castleView.Activate();
			}
		}

		/// <summary>
		/// Viewport coordinates run from 0 to 1 across the main camera; the depth component is
		/// dropped when converting to Vector2.
		/// </summary>
		public Vector2 GetHeroPositionViewportFactor(bool isEnemy) {
			Vector3 heroPosition;
			if (isEnemy) {
				heroPosition = enemyCastleHero.GetPosition();
			} else {
				heroPosition = friendlyCastleHero.GetPosition();
			}

			return Camera.main.WorldToViewportPoint(heroPosition);
		}

		/// <summary>
		/// Returns pixel coordinates as seen by the given UI camera.
		/// </summary>
		public Vector2 GetHeroScreenPosition(Camera uiCamera, bool isEnemy) {
			Vector3 heroPosition;
			if (isEnemy) {
				heroPosition = enemyCastleHero.GetPosition();
			} else {
				heroPosition = friendlyCastleHero.GetPosition();
			}

			return RectTransformUtility.WorldToScreenPoint(uiCamera, heroPosition);
		}

		/// <summary>
		/// Any effect already on the tower is stopped first, so each tower keeps only one. This
		/// needs the tower to be registered, since its position is read.
		/// </summary>
		public void ShowTowerUpgradeEffect(int towerId) {
			if (towerUpgradeVfxDictionary.ContainsKey(towerId)) {
				RemoveTowerUpgradeEffect(towerId);
			}

			var instanceVfx = Instantiate(towerUpgradeVfx);
			instanceVfx.transform.position = GetView<SimTowerView>(towerId).transform.position;
			towerUpgradeVfxDictionary[towerId] = instanceVfx;
		}

		/// <summary>
		/// Stops the effect and forgets it; unknown ids are ignored. TowerDies calls this before
		/// the tower's death effect plays.
		/// </summary>
		public void RemoveTowerUpgradeEffect(int towerId) {
			if (!towerUpgradeVfxDictionary.ContainsKey(towerId)) {
				return;
			}

			var vfx = towerUpgradeVfxDictionary[towerId];
			vfx.Stop();
			towerUpgradeVfxDictionary.Remove(towerId);
		}

		/// <summary>
		/// Activates and shows the bridge view stored by SetupBackground, if there is one.
		/// </summary>
		public void ShowBridges() {
			if (bridgeView != null) {
				bridgeView.gameObject.SetActive(true);
				bridgeView.ShowBridges();
			}
		}
	}
}
