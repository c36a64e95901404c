// The scene table: which root objects each of the game's scenes holds, as the Unity scenes did. Scene 0 is "Boot",
// 1 the frontend; "GameLauncher" and "Gameplay" are loaded additively for a battle. The prefabs the battle loads
// by path (troops, towers, castles, missiles, arenas) are blank placeholders holding their view components.
using System.IO;
using System.Linq;
using System.Reflection;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zeus;
using Zeus.Gameplay;
using Zeus.UI;

namespace Player
{
    public static class SceneTable
    {
        public static void Register()
        {
            Resources.RegisterPrefab("UnitPrefabs/", typeof(SimTroopView));
            Resources.RegisterPrefab("TowerPrefabs/", typeof(SimTowerView));
            Resources.RegisterPrefab("LevelParts/", typeof(SimCastleView));
            Resources.RegisterPrefab("Missiles/", typeof(SimMissileView));
            Resources.RegisterPrefab("Assets/Art/Arenas/", typeof(Zeus.Views.ArenaView), typeof(SpriteRenderer));
            Resources.RegisterPrefab("Assets/Art/Units/", typeof(Dravetor.Animation2D.SpriteAnimator), typeof(SpriteRenderer));
            Resources.RegisterPrefab("Assets/Art/Realtime/Heroes/Prefabs/", typeof(Animator));
            Resources.RegisterPrefab("Assets/Prefabs/Spells/Fireball", typeof(FireballSpellView));
            Resources.RegisterPrefab("Assets/Art/Realtime/Towers/Prefabs/", typeof(Zeus.Views.CogTurretView), typeof(Animator));
            Resources.RegisterPrefab("Chests/Prefabs/", typeof(Zeus.Views.ChestView), typeof(Animator));
            Resources.RegisterPrefab("UIScreensTemp/NewStartupUI", typeof(UI.Screens.StartupUI));

            // The enemy's castle prefab is the one on the second player's side of the field.
            SetField(Resources.Load<GameObject>("LevelParts/Castle - Enemy").GetComponent<SimCastleView>(), "isSecondPlayer", true);

            SceneManager.RegisterScene("Boot", () =>
            {
                new GameObject("BootManager").AddComponent<Boot.BootManager>();
                new GameObject("EPSUnitySocialHelper").AddComponent<EPSUnitySocialHelper>();
            });

            SceneManager.RegisterScene("Frontend", () =>
            {
                var tutorial = new GameObject("TutorialController");
                tutorial.SetActive(false);
                var controller = tutorial.AddComponent<TutorialController>();
                controller.Steps = TutorialAssets.LoadSteps(Path.Combine(Folders.Data(), "Tutorial.json"));
                var tutorialUI = Resources.Load<GameplayTutorialUI>("Tutorial/GameplayTutorialUI");
                // The speech bubbles are prefabs holding the character and its text.
                SetField(tutorialUI.dialogueContainer, "enterFromLeftPrefab", Resources.Load<TutorialCharacterAndText>("Tutorial/DialogueFromLeft").gameObject);
                SetField(tutorialUI.dialogueContainer, "enterFromRightPrefab", Resources.Load<TutorialCharacterAndText>("Tutorial/DialogueFromRight").gameObject);
                controller.tutorialUIObject = tutorialUI.gameObject;
                tutorial.SetActive(true);

                new GameObject("PopupManager").AddComponent<PopupManager>();
                new GameObject("UIManager").AddComponent<UIManager>();
            });

            SceneManager.RegisterScene("GameLauncher", () =>
            {
                new GameObject("GameLaunchFlowController").AddComponent<GameLaunchFlowController>();
            });

            SceneManager.RegisterScene("Gameplay", () =>
            {
                // The camera looks at the battlefield's middle; a tap's screen point becomes a ray into the lane.
                var camera = new GameObject("Gameplay Camera");
                camera.tag = "MainCamera";
                camera.transform.position = new Vector3(0, 0, -10);
                camera.AddComponent<Camera>().orthographic = true;
                camera.AddComponent<ScaleWithCamera>();

                // The lane: the whole battlefield, where a tap (or a dragged card) lands.
                var lane = new GameObject("Lane");
                lane.SetActive(false);
                var box = lane.AddComponent<BoxCollider>();
                box.size = new Vector3(MapHelper.enemyX - MapHelper.friendlyX, MapHelper.topY - MapHelper.bottomY, 1f);
                box.center = new Vector3(0, (MapHelper.topY + MapHelper.bottomY) / 2f, 0);
                var inputLane = lane.AddComponent<Lane>();

                var game = new GameObject("GameManager");
                game.SetActive(false);
                var manager = game.AddComponent<GameManager>(); // with its ViewManager and BeamManager
                var views = game.GetComponent<ViewManager>();
                views.inputLane = inputLane;
                SetField(views, "shieldPrefab", Resources.Load<Zeus.Views.ShieldCollectionView>("Gameplay/Shield").gameObject);
                SetField(views, "bridgeViewPrefab", Resources.Load<Zeus.Views.BridgeView>("Gameplay/Bridges").gameObject);

                // The HUD: hand, elixir, timer, towers.
                var hud = new GameObject("GameplayUI");
                hud.SetActive(false);
                hud.AddComponent<Canvas>();
                hud.AddComponent<GameTimerUI>();
                var gameplayUI = hud.AddComponent<GameplayUI>();
                gameplayUI.viewManager = views;
                SetField(manager, "gameplayUI", gameplayUI);
                // The game over screen is a canvas of its own: the HUD goes when it comes.
                var gameOver = new GameObject("GameOverUI");
                gameOver.SetActive(false);
                gameplayUI.gameOverUi = gameOver.AddComponent<GameOverUIController>();
                // The hero's card art and its power's ready effect, by hero id (the design data's heroes).
                gameplayUI.HeroCards = new[] { "HeroCards/Hero-0" };
                SetField(gameplayUI, "HeroPowerReadyPrefabs", new[] { Resources.Load<ParticleSystem>("Gameplay/HeroPowerReady").gameObject });
                SetField(gameplayUI, "SpellCastUIPrefab", Resources.Load<SpellUI>("Gameplay/SpellCastUI").gameObject);

                // The two heroes of the versus screen, that the game over screen shows again.
                var heroes = new[] { VSScreenHeroController.hero1Tag, VSScreenHeroController.hero2Tag }.Select(name => new GameObject(name)).ToArray();
                foreach (GameObject hero in heroes)
                {
                    hero.SetActive(false);
                    hero.AddComponent<VSScreenHeroController>();
                    hero.AddComponent<Animator>();
                }

                foreach (GameObject root in heroes.Concat(new[] { lane, game, hud, gameOver }))
                {
                    foreach (Component component in root.GetComponents<Component>())
                    {
                        Resources.WireBlankFields(component);
                    }
                }
                // The hand's card: the template each card of the hand is copied from.
                gameplayUI.unitSelectionTemplateButton.AddComponent<CardDragHandler>();
                gameplayUI.unitSelectionTemplateButton.AddComponent<TutorialPointerMarker>();
                Resources.WireBlankFields(gameplayUI.unitSelectionTemplateButton.GetComponent<UnitSelectionButton>());
                // The elixir bar's ten flashes.
                for (int i = 0; i < 10; i++)
                {
                    var flash = new GameObject("Flash" + i);
                    flash.transform.SetParent(gameplayUI.FlashHolder.transform, false);
                    flash.AddComponent<UnityEngine.UI.Image>();
                }
                foreach (GameObject root in heroes.Concat(new[] { lane, game, hud }))
                {
                    root.SetActive(true);
                }
            });
        }

        /// <summary>Sets a serialized field that the scene or prefab file would set.</summary>
        private static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
