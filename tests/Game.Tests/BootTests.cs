/*
 * Boots the game once for every test in the "Game" collection and checks that boot, the request
 * queue and the data loaders. The fixture copies the design data into a temp root and edits it so
 * battles finish quickly and the new player gets more gems. It then starts the backend and the
 * game server on that copy, loads the first scene and runs frames until the boot completes,
 * recording what the new player holds. BootTests covers the request queue by stopping and
 * restarting the backend, and the loaders by serving an altered copy of a file through Loaded.
 * After each test, Dispose reloads the restored file so later tests see the original data. Pump is
 * the frame loop that every test class here uses to wait.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using Boot;
using Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Backend = Player.Backend;

namespace Game.Tests
{
    /// <summary>
    /// One boot of the game for all the tests: the backend stand-in on a temp copy of data/ and a temp state dir,
    /// the client's files in a temp dir, scene "Boot" loaded and frames run until BootManager.IsBooted.
    /// </summary>
    public sealed class BootFixture : IDisposable
    {
        /// <summary>
        /// A unique temp folder holding data, backend and client; Dispose deletes it with
        /// everything inside.
        /// </summary>
        public readonly string Root;
        public readonly string DataDir;
        public readonly Backend Backend;
        public readonly Player.GameServer GameServer;
        /// <summary>
        /// The boot's result is stored rather than asserted, so each test's constructor can fail on
        /// it with a clear message.
        /// </summary>
        public readonly bool Booted;
        public readonly int TutorialStageAtBoot;
        /// <summary>
        /// Maps each card FID to the values held for it; a lookup, so an FID held as several cards
        /// gives several values.
        /// </summary>
        public readonly ILookup<string, long> HeldAtBoot;

        public BootFixture()
        {
            // The "N" format gives 32 hex digits without dashes, so each run gets its own folder
            // name.
            Root = Path.Combine(Path.GetTempPath(), "zeus-boot-" + Guid.NewGuid().ToString("N"));
            DataDir = Path.Combine(Root, "data");
            Directory.CreateDirectory(DataDir);
            // The source folder is the one holding design.json; every file below it is copied,
            // keeping its relative path.
            string data = Path.GetDirectoryName(Design.Path("design.json"));
            foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                // The subfolder is created first because File.Copy does not create missing
                // directories.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(DataDir, Path.GetRelativePath(data, file))));
                File.Copy(file, Path.Combine(DataDir, Path.GetRelativePath(data, file)));
            }
            // The design copy is edited before the backend and game server start, so both read the
            // quicker battle.
            QuickBattle(Path.Combine(DataDir, "design.json"));
            // enough gems for every purchase the tests make, in any order
            string backend = Path.Combine(DataDir, "Backend.json");
            // This is a plain text replacement, so it takes effect only where Backend.json holds
            // exactly "commodityGem:100".
            File.WriteAllText(backend, File.ReadAllText(backend).Replace("\"commodityGem:100\"", "\"commodityGem:300\""));
            // Client files, such as the uid.txt read by SecondLoginFindsTheSamePlayer, go under
            // Root/client.
            Application.persistentDataPath = Path.Combine(Root, "client");
            Backend = new Backend(DataDir, Path.Combine(Root, "backend"));
            Backend.Start();
            GameServer = new Player.GameServer(DataDir, Backend);
            GameServer.Start();
            // The scenes are registered and the servers already started before scene 0 loads, so
            // the boot's first requests find the backend up.
            Player.SceneTable.Register();
            SceneManager.LoadScene(0);
            // Waits up to 30 real seconds for BootManager.IsBooted.
            Booted = BootTests.Pump(() => BootManager.IsBooted, 30);
            // Read straight after the boot, before any test moves the tutorial on.
            TutorialStageAtBoot = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().TutorialStage;
            // what the new player holds at the boot, before the tests that follow spend and win
            HeldAtBoot = JsonDocument.Parse(File.ReadAllText(Path.Combine(DataDir, "Backend.json"))).RootElement.GetProperty("NewPlayer").GetProperty("Cards")
                .EnumerateArray().Select(c => c.GetString().Split(':')[0]).Distinct()
                .SelectMany(fid => MonoSingletonAuto<ProfileManager>.Instance.GetFriendlyCards(fid)).ToLookup(c => c.FID, c => c.Value);
        }

        /// <summary>
        /// The battle's simulation ticks in real time: for the tutorial's battle to end in well under a minute, the
        /// towers and castles (design data "towers" and "obstacles") have a tenth of their hitpoints and elixir grows
        /// four times as fast.
        /// </summary>
        private static void QuickBattle(string path)
        {
            // Elixir growth goes from 0.025 to 0.1, four times as fast; like the gem edit, it
            // needs exactly this text.
            string design = File.ReadAllText(path).Replace("\"cardCurrencyGrowth\": 0.025", "\"cardCurrencyGrowth\": 0.1");
            foreach (string section in new[] { "\"towers\"", "\"obstacles\"" })
            {
                // A section ends at the next line that starts with two spaces and a quote, which
                // is the next top-level key when design.json is indented by two spaces.
                int start = design.IndexOf(section, StringComparison.Ordinal);
                int end = design.IndexOf("\n  \"", start + section.Length, StringComparison.Ordinal);
                // Integer division cuts each hitpoints value inside the section to a tenth: 2500
                // becomes 250, 15 becomes 1 and 9 becomes 0.
                string weaker = System.Text.RegularExpressions.Regex.Replace(design.Substring(start, end - start), "\"hitpoints\": (\\d+)",
                    m => "\"hitpoints\": " + int.Parse(m.Groups[1].Value) / 10);
                // The weakened section is spliced back between the text before and after it, and
                // the other sections stay unchanged.
                design = design.Substring(0, start) + weaker + design.Substring(end);
            }
            File.WriteAllText(path, design);
        }

        public void Dispose()
        {
            // The game server is stopped before the backend it was created with; the temp tree is
            // deleted last.
            GameServer.Stop();
            Backend.Stop();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>The tests that share the one boot of the game (and what it goes on to: the frontend, the tutorial).</summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<BootFixture>
    {
    }

    /// <summary>
    /// The start: the boot from scene "Boot" to a loaded profile, the request queue's errors and retries
    /// (ServerDataManager, ProfileManager) and each data loader on a file with a bad entry, through the game's own
    /// classes and the backend stand-in. A test that alters a data file has its loader read the original again after.
    /// </summary>
    [Collection("Game")]
    public class BootTests : IDisposable
    {
        private readonly BootFixture boot;
        /// <summary>
        /// Set by Loaded when a test serves an altered file; Dispose then calls that loader again
        /// on the restored file.
        /// </summary>
        private Action reload;

        public BootTests(BootFixture boot)
        {
            this.boot = boot;
            // Each test fails here with a clear message when the shared boot did not complete.
            Assert.True(boot.Booted, "the game booted");
        }

        public void Dispose()
        {
            if (reload != null)
            {
                // Loaded gives the drain's error flag, so false means the original file loaded
                // again without error.
                Assert.False(Loaded(reload), "the original data file loads again");
            }
        }

        private static ServerDataManager Server => MonoSingletonAuto<ServerDataManager>.Instance;

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>Runs frames (1/30 s each) until done, for at most the given real seconds.</summary>
        public static bool Pump(Func<bool> done, double seconds = 20)
        {
            // The limit counts real time; each step advances the game by 1/30 s, and the 2 ms
            // sleep gives other threads, such as the HTTP servers, time to run.
            var clock = Stopwatch.StartNew();
            // The condition is checked before any frame, so a condition already true returns true
            // with no frame run, e.g. Pump(() => true).
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                PlayerLoop.Step(1f / 30f);
                Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>Sends a request and runs frames until it calls back; gives the bool it called back with.</summary>
        private static bool Sent(Action<ServerDataManager.ServerResponseDel> send)
        {
            // Stays null until the request calls back with its error flag; the Pump assertion
            // fails the test when no callback comes within 20 seconds.
            bool? error = null;
            send(e => error = e);
            Assert.True(Pump(() => error.HasValue), "the request called back");
            return error.Value;
        }

        /// <summary>Has the loader fetch its file (served altered when alter is given) and drains; gives the drain's error.</summary>
        private bool Loaded(Action load, string file = null, Func<string, string> alter = null)
        {
            // Without a file, the loader simply runs again on the current data, which is how
            // Dispose reloads.
            string path = file == null ? null : Path.Combine(boot.DataDir, file);
            string original = path == null ? null : File.ReadAllText(path);
            if (path != null)
            {
                string altered = alter(original);
                // Makes the test fail when its replacement matched nothing and left the file as it
                // was.
                Assert.NotEqual(original, altered);
                File.WriteAllText(path, altered);
                reload = load;
            }
            try
            {
                load();
                // The loader only queues its file; DrainRequestedDataFiles fetches the queued
                // files and calls back with the error flag.
                return Sent(del => Server.DrainRequestedDataFiles(null, del));
            }
            finally
            {
                // The original text is written back even when the loader throws; reloading it is
                // left to Dispose.
                if (path != null)
                {
                    File.WriteAllText(path, original);
                }
            }
        }

        /// <summary>
        /// Reads the source data folder rather than the temp copy, so the values come from the
        /// unedited files.
        /// </summary>
        private static JsonElement Data(string file)
        {
            return JsonDocument.Parse(File.ReadAllText(Design.Path(file))).RootElement;
        }

        /// <summary>
        /// Reads a single number, such as RetryDelaySeconds, from the server settings.
        /// </summary>
        private static float Setting(string name)
        {
            return Data("ServerSettings.json").GetProperty(name).GetSingle();
        }

        //==================================================================================
        // The boot
        //==================================================================================
        [Fact]
        public void BootLogsInANewPlayerAndEveryLoaderHoldsItsData()
        {
            // Backend.json is read from the temp copy, with its raised gem count, because that
            // copy is what the backend gave the new player.
            JsonElement newPlayer = JsonDocument.Parse(File.ReadAllText(Path.Combine(boot.DataDir, "Backend.json"))).RootElement.GetProperty("NewPlayer");
            Assert.Equal(newPlayer.GetProperty("TutorialStage").GetInt32(), boot.TutorialStageAtBoot);
            foreach (string card in newPlayer.GetProperty("Cards").EnumerateArray().Select(c => c.GetString()))
            {
                // Every FID must be held exactly once; the value is compared only when the entry
                // gives one.
                string[] parts = card.Split(':');
                var held = boot.HeldAtBoot[parts[0]].ToList();
                Assert.True(held.Count == 1, "the new player holds " + card);
                if (parts.Length > 1)
                {
                    Assert.Equal(long.Parse(parts[1]), held[0]);
                }
            }

            var goblins = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>("creepGoblinSwarm_0");
            Assert.Equal("rare", goblins.rarity);
            Assert.Equal(Data("Localisation.JSON").GetProperty("texts").GetProperty("card.type.troop").GetString(),
                MonoSingletonAuto<LocalisationManager>.Instance.LookupString("card.type.troop"));
            Assert.Equal(Data("Tweaks.JSON").GetProperty("CartelMaxMembers").GetInt32(), MetaConstsManager.metaConsts.CartelMaxMembers);
            // Both sides are sorted, so only the sets of card ids must match, not their order.
            Assert.Equal(Data("design.json").GetProperty("cards").EnumerateArray().Select(c => c.GetProperty("id").GetInt32()).OrderBy(i => i),
                MonoSingletonAuto<DataStore>.Instance.CardLookupTable.Keys.OrderBy(i => i));
            Assert.Equal("starterBundle", MonoSingletonAuto<OfferContentManager>.Instance.GetOfferContentByFriendlyID("offerStarterBundle").contentID);
            Assert.Equal(Data("StoreLayout.JSON").EnumerateObject().Select(c => c.Name),
                StoreContentManager.Instance.GetActiveCategories().Select(c => c.CategoryName));
            Assert.Equal(new[] { 1, 2, 3 }, LoadingTipsManager.Instance.GetLoadingTips().Select(t => t.tipNumber));
        }

        [Fact]
        public void SecondLoginFindsTheSamePlayer()
        {
            string uid = Profile.GetUID();
            int logins = Profile.LoginCount();

            // Sent gives false when no error occurred; the login count then rises by exactly one.
            Assert.False(Sent(del => Profile.RequestLogin(del)));

            Assert.Equal(uid, Profile.GetUID());
            Assert.Equal(logins + 1, Profile.LoginCount());
            Assert.Equal(uid, File.ReadAllText(Path.Combine(Application.persistentDataPath, "uid.txt")).Trim());
        }

        //==================================================================================
        // The request queue
        //==================================================================================
        [Fact]
        public void GracefulFailIsAnAnswerWhoseErrorStringIsKeyAndText()
        {
            long gems = Profile.Gems();

            // Sent gives false here because the backend did answer: its refusal is recorded as a
            // GracefulFail whose error string pairs a key with its text.
            bool error = Sent(del => Profile.RequestPurchaseItem("purchaseCoins_2", del));   // costs 500 gems

            Assert.False(error);
            Assert.Equal(ServerDataManager.ServerErrorType.GracefulFail, Server.GetErrorType());
            Assert.Equal("notEnough=commodityGem", Server.GetErrorString());
            Assert.Equal(gems, Profile.Gems());
        }

        [Fact]
        public void RequestIsTriedAgainWhileTheBackendIsDownAndGoesThroughWhenItIsBack()
        {
            bool? error = null;
            // With the backend down, the request fails and is queued for another try.
            boot.Backend.Stop();
            try
            {
                Profile.RequestProfile(e => error = e);
                float start = Time.time;
                // Waits one and a half retry delays of game time, so the first try has certainly
                // failed while further tries remain, and nothing has been reported yet.
                Pump(() => Time.time - start > 1.5f * Setting("RetryDelaySeconds"));   // the first try has failed
                Assert.Null(error);
            }
            finally
            {
                // The backend is restarted in finally so that later tests have it even if an
                // assertion fails.
                boot.Backend.Start();
            }

            // The next retry reaches the restarted backend, so the request succeeds and no error
            // remains recorded.
            Assert.True(Pump(() => error.HasValue));
            Assert.False(error.Value);
            Assert.Equal(ServerDataManager.ServerErrorType.None, Server.GetErrorType());
        }

        [Fact]
        public void RequestFailsWithALinkErrorWhenTheBackendStaysDownThroughEveryRetry()
        {
            bool error;
            float start = Time.time;
            boot.Backend.Stop();
            try
            {
                // The backend stays down for the whole wait, so every try fails and Sent gets the
                // failure.
                error = Sent(del => Profile.RequestProfile(del));
            }
            finally
            {
                boot.Backend.Start();
            }

            Assert.True(error);
            // The game time spent must cover every retry delay, e.g. at least 3 × 2 = 6 s if there
            // were three retries two seconds apart.
            Assert.True(Time.time - start >= Setting("RequestRetries") * Setting("RetryDelaySeconds"), "it was tried again after each delay");
            Assert.Equal(ServerDataManager.ServerErrorType.LinkError, Server.GetErrorType());
            Assert.StartsWith("LinkError=", Server.GetErrorString());
        }

        [Fact]
        public void StaleNonceCatchesUpWithTheBackendAndTheRequestGoesThrough()
        {
            // the same player on another device has used a far higher nonce
            string body = "{\"UID\":\"" + Profile.GetUID() + "\",\"Nonce\":" + (DateTime.UtcNow.Ticks / 1000) + ",\"Cmd\":\"getProfile\"}";
            // HttpClient.Send is the synchronous form, so no frames have to run while waiting for
            // the reply.
            using (var http = new HttpClient())
            using (HttpResponseMessage reply = http.Send(new HttpRequestMessage(HttpMethod.Post, boot.Backend.Url + "cmd") { Content = new StringContent(body, Encoding.UTF8, "application/json") }))
            using (var reader = new StreamReader(reply.Content.ReadAsStream()))
            {
                Assert.DoesNotContain("\"Error\"", reader.ReadToEnd());
            }

            // The client's own next request, with its lower nonce, must still go through with no
            // error recorded.
            Assert.False(Sent(del => Profile.RequestProfile(del)));
            Assert.Equal(ServerDataManager.ServerErrorType.None, Server.GetErrorType());
        }

        //==================================================================================
        // The data loaders on a file with a bad entry
        //==================================================================================
        [Fact]
        public void CardCatalogueWithAnEntryWithoutFriendlyIDFailsToLoad()
        {
            var cards = MonoSingletonAuto<CardDefinitionManager>.Instance;

            // Removing the wyvern entry's friendlyID key makes the whole file fail to load, and
            // that card is undefined afterwards.
            bool error = Loaded(cards.LoadData, "AllTheCards2.JSON", s => s.Replace("{\"friendlyID\": \"creepWyvern_0\",", "{"));

            Assert.True(error);
            Assert.StartsWith("DataFile=AllTheCards2.JSON: ", Server.GetErrorString());
            Assert.Null(cards.CardDefinition("creepWyvern_0"));
        }

        [Fact]
        public void TweakOfTheWrongTypeRejectsTheFileAndTheTweaksStay()
        {
            MetaConsts before = MetaConstsManager.metaConsts;

            // One invalid value and one valid change: the whole file is rejected, so the valid
            // change to 7 does not take effect either.
            bool error = Loaded(MetaConstsManager.LoadData, "Tweaks.JSON",
                s => s.Replace("\"CartelMaxMembers\": 50", "\"CartelMaxMembers\": \"many\"").Replace("\"rankForClans\": 2", "\"rankForClans\": 7"));

            Assert.True(error);
            Assert.StartsWith("DataFile=Tweaks.JSON: ", Server.GetErrorString());
            Assert.Contains("CartelMaxMembers", Server.GetErrorString());
            // Assert.Same shows the previous MetaConsts object was kept, not replaced by a partly
            // read one.
            Assert.Same(before, MetaConstsManager.metaConsts);
            Assert.Equal(2, MetaConstsManager.metaConsts.rankForClans);
        }

        [Fact]
        public void TextThatIsNotAStringRejectsTheFileAndTheTextsStay()
        {
            var texts = MonoSingletonAuto<LocalisationManager>.Instance;

            // As with the tweaks, an object where a string belongs rejects the file, so the valid
            // Spell-to-Magic change is dropped too.
            bool error = Loaded(texts.LoadData, "Localisation.JSON",
                s => s.Replace("\"card.type.troop\": \"Troop\"", "\"card.type.troop\": {\"a\": 1}").Replace("\"card.type.spell\": \"Spell\"", "\"card.type.spell\": \"Magic\""));

            Assert.True(error);
            Assert.StartsWith("DataFile=Localisation.JSON: ", Server.GetErrorString());
            Assert.Equal("Troop", texts.LookupString("card.type.troop"));
            Assert.Equal("Spell", texts.LookupString("card.type.spell"));
        }

        [Fact]
        public void DesignCardWithAnUnreadableValueTakesTheDefaultAndTheRestLoads()
        {
            var design = MonoSingletonAuto<DataStore>.Instance;

            // Card 1's cost becomes the string "three"; the drain reports no error and only that
            // field falls back to its default.
            bool error = Loaded(design.LoadData, "design.json", s => s.Replace("\"spawnAmount\": 1, \"cost\": 3,", "\"spawnAmount\": 1, \"cost\": \"three\","));

            Assert.False(error);
            // Cost 0 is the default for the unreadable value, while the same card's name and card
            // 2's cost of 3 load as usual.
            Assert.Equal(0, design.CardLookupTable[1].Cost);
            Assert.Equal("Swordsman", design.CardLookupTable[1].Name);
            Assert.Equal(3, design.CardLookupTable[2].Cost);
            Assert.Equal(design.GameData.AllCards.Count, design.CardLookupTable.Count);
        }

        [Fact]
        public void OfferContentWithABadImageEntryIsLoggedAndStillLoads()
        {
            var offers = MonoSingletonAuto<OfferContentManager>.Instance;

            // An image entry without its ":file" part is only logged; the changed contentID shows
            // the rest of the file was loaded.
            bool error = Loaded(offers.LoadData, "OfferContent.JSON",
                s => s.Replace("\"Background:background.png\"", "\"Background\"").Replace("\"contentID\": \"starterBundle\"", "\"contentID\": \"starterBundle2\""));

            Assert.False(error);
            Assert.Equal("starterBundle2", offers.GetOfferContentByFriendlyID("offerStarterBundle").contentID);
        }

        [Fact]
        public void StoreColourThatIsNotAHexCodeReadsAsWhite()
        {
            // The index comes from the source file, which the copy in DataDir matches for this
            // file because the fixture edits only design.json and Backend.json.
            int first = File.ReadAllText(Design.Path("StoreLayout.JSON")).IndexOf("\"#FFD700\"", StringComparison.Ordinal);

            // Removing the character after the opening quote drops the '#', leaving FFD700, which
            // is not read as a hex colour.
            bool error = Loaded(StoreContentManager.Instance.LoadData, "StoreLayout.JSON", s => s.Remove(first + 1, 1));

            Assert.False(error);
            StoreContentCategory coins = StoreContentManager.Instance.GetActiveCategories().Single(c => c.CategoryName == "Coins");
            // The edited entry reads as white, while the next entry, still written "#FFD700",
            // stays gold (255, 215, 0).
            Assert.Equal(new[] { Color.white, (Color)new Color32(255, 215, 0, 255) }, coins.Content.Select(i => i.qtyColor));
        }

        [Fact]
        public void LoadingTipOfTheWrongTypeRejectsTheFileAndTheTipsStay()
        {
            LoadingTipsManager.LoadingTipStruct[] before = LoadingTipsManager.Instance.GetLoadingTips();

            // A tip number given as a string rejects the file; the error string names the field at
            // fault.
            bool error = Loaded(LoadingTipsManager.Instance.LoadData, "LoadingTips.JSON", s => s.Replace("\"tipNumber\": 2", "\"tipNumber\": \"two\""));

            Assert.True(error);
            Assert.StartsWith("DataFile=LoadingTips.JSON: ", Server.GetErrorString());
            Assert.Contains("tipNumber", Server.GetErrorString());
            // Assert.Same shows the manager kept the very same tips array it held before.
            Assert.Same(before, LoadingTipsManager.Instance.GetLoadingTips());
        }
    }
}
