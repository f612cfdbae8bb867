/*
 * Tests that build game components on fresh GameObjects, set their fields, advance time with
 * FrameLoop.Step and then check what the components produced. Static engine and game state carries
 * from one call to the next, so each test sets its inputs (seeds, handlers, languages) before the
 * call that reads them. Two helpers prepare shared setups: Lexicons loads text files under two
 * languages, and HostManagers starts a network host and runs GameStateManager through ToGameStart.
 * The only per-test field is m_host, which HostManagers sets and Dispose stops.
 */
using System;
using System.Collections.Generic;
using dradelin.Game;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Narrative;
using dradelin.Game.Networking;
using dradelin.Game.Progression;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Narrative, text files, account, scoring and the game managers (src/dradelin/Game and its
    // Narrative, ExternalFiles, Cinematics, Loot, FX folders). Engine state is static, so these run
    // one at a time.
    [Collection("Engine")]
    public class GameTests : EngineTests
    {
        /// <summary>
        /// Null unless the test called HostManagers; Dispose uses that null check to know whether a
        /// host must be stopped.
        /// </summary>
        UnityEngine.Networking.NetworkManager m_host;

        /// <summary>
        /// Stops any host this test started before the base clean-up runs, so a running host does
        /// not carry into the next test.
        /// </summary>
        public override void Dispose()
        {
            if (m_host != null)
                m_host.StopHost();
            base.Dispose();
        }

        [Fact]
        public void Story_database_finds_the_line_for_a_plot_mission_sequence_and_condition()
        {
            // Only the component's presence matters: the lookups below are static calls, so the
            // object is not kept.
            new GameObject("StoryDatabase").AddComponent<MainStoryDatabase>();

            // Arguments after the element kind are plot, mission and sequence as strings; sequence
            // "0" of mission "1" in MainPlot has the interlocutor "Mentor".
            Assert.Equal("Mentor", MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.interlocutor, "MainPlot", "1", "0"));
            // The last two strings are a condition name and its value, so only lines that hold for
            // a female player are returned, here one line.
            Assert.Equal(new[] { "Count me in." }, MainStoryDatabase.SearchForStrings(MainStoryDatabase.DialogElements.dialog, "MainPlot", "1", "1", "player sex", "Female"));
            // A sequence that has no entry gives null, not an exception.
            Assert.Null(MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.dialog, "MainPlot", "1", "9"));
        }

        [Fact]
        public void Demo_mission_mail_is_generated_from_the_seed_with_its_tags_replaced()
        {
            // The seed is stored before the generator is added, so it is already there when the
            // generator builds its game.
            PlayerPrefs.SetInt("TempSeed", 7);
            MissionGenerator generator = new GameObject("Mail").AddComponent<MissionGenerator>();
            MissionMailFiller filler = generator.gameObject.AddComponent<MissionMailFiller>();
            filler.MG = generator;
            // The filler needs both its generator and the Text target before the frame step below,
            // which is when the mail body gets written.
            filler.mailBody = new GameObject("Body").AddComponent<Text>();
            FrameLoop.Step();

            GeneratedGame mail = generator.generatedGame;
            Assert.Equal("TypeA", mail.missionType.Type);
            // A second generator is read without any frame step, so generatedGame is set as soon
            // as the component is added; with TempSeed still 7 it must match the first one.
            Assert.Equal(mail.ToString(), new GameObject("Again").AddComponent<MissionGenerator>().generatedGame.ToString());
            // The mail opens with the player's first name twice, in the greeting and again at the
            // start of the next line.
            Assert.StartsWith("Hello " + mail.player.FirstName + ",\n" + mail.player.FirstName + ", a client", filler.mailBody.text);
            // The pronoun follows the mentor's Sex field: "F" gives "she", anything else gives
            // "he".
            Assert.Contains(mail.mentor.Sex == "F" ? " she will be watching" : " he will be watching", filler.mailBody.text);
            // Every %tag has been replaced, both in the body and in the generated game's text.
            Assert.DoesNotContain("%", filler.mailBody.text + mail.ToString());
        }

        [Fact]
        public void Species_name_is_an_initial_and_a_prefix_joined_to_a_suffix()
        {
            RandomNameGenerator names = new GameObject("Names").AddComponent<RandomNameGenerator>();
            // Only a fox entry is given, and the race passed below must match it.
            names.generationData = new RandomNameGenerator.Names { species = new List<RandomNameGenerator.SpeciesName> {
                new RandomNameGenerator.SpeciesName { race = NarrativeNPC.RaceEnum.fox, prefixes = Resources.Load<TextAsset>("Names/NameStart"), suffixes = Resources.Load<TextAsset>("Names/NameExt") } } };

            string name = RandomNameGenerator.GenerateCharacterFromRace(NarrativeNPC.RaceEnum.fox);

            // The name is a capital initial, a period and a space, one of six prefixes, then one
            // or more suffixes; "K. Korek" matches as K + Kor + ek.
            Assert.Matches(@"^[A-Z]\. (Kor|Mal|Tri|Vex|Dun|Sar)(ek|an|ov|ira|ul|os)+$", name);
        }

        // A seed gives one name whatever name came before, so the lobby's missions (NPCs, corporations) of one
        // seed are the same on host and guest.
        [Fact]
        public void One_seed_gives_the_same_name_and_the_same_missions_twice()
        {
            RandomNameGenerator names = new GameObject("Names").AddComponent<RandomNameGenerator>();
            // Every race gets the same two name files, so whatever race the factory picks has data
            // to draw from.
            names.generationData = new RandomNameGenerator.Names { species = new List<RandomNameGenerator.SpeciesName>() };
            foreach (NarrativeNPC.RaceEnum race in Enum.GetValues(typeof(NarrativeNPC.RaceEnum)))
                names.generationData.species.Add(new RandomNameGenerator.SpeciesName { race = race, prefixes = Resources.Load<TextAsset>("Names/NameStart"), suffixes = Resources.Load<TextAsset>("Names/NameExt") });
            // The seed is reset inside the lambda, so both calls start from the same random state
            // no matter what ran before.
            Func<string> seed3 = () => { UnityEngine.Random.seed = 3; return RandomNameGenerator.GenerateCharacterFromRace(NarrativeNPC.RaceEnum.fox); };
            Func<string> missions = () =>
            {
                UnityEngine.Random.seed = 1; // as the lobby builds its list from its seed
                // A new factory on each call starts with full name and corporation pools, so
                // used-up pools cannot make the two lists differ.
                MissionFactory factory = new MissionFactory();
                string list = "";
                for (int i = 0; i < 3; i++)
                {
                    NarrativeMission mission = factory.GenerateMission(-1);
                    // Each mission adds its client pseudonym, client corporation and target
                    // corporation to the list, so any difference across three missions makes the
                    // strings unequal.
                    list += mission.ClientNPC.pseudo + "/" + mission.ClientCorpo.name + "/" + mission.TargetCorpo.name + ";";
                }
                return list;
            };

            Assert.Equal(seed3(), seed3());
            Assert.Equal(missions(), missions());
        }

        [Fact]
        public void Corporations_are_handed_out_once_each_before_any_repeats()
        {
            CorpoFactory corpos = new CorpoFactory();
            // Three draws go into a set; the next assert needs exactly three names, so none of
            // them repeats.
            var names = new HashSet<string> { corpos.GenerateUnique().name, corpos.GenerateUnique().name, corpos.GenerateUnique().name };

            Assert.Equal(new[] { "C.L.A.W. Media", "Genethics", "LEXYK" }, new SortedSet<string>(names));
            // The fourth draw comes from a used-up pool and has to repeat one of the first three.
            Assert.Contains(corpos.GenerateUnique().name, names);
            // GenerateOtherCorpo never returns a corporation with the name it was given.
            Assert.NotEqual("LEXYK", corpos.GenerateOtherCorpo(new NarrativeCorpo("LEXYK")).name);
        }

        // The NPC data holds 16 last names and 8 first names and pseudonyms of each gender; one factory
        // keeps handing out clients once they are all used, repeating names.
        [Fact]
        public void Mission_factory_gives_a_client_for_every_mission_after_the_name_pools_are_used_up()
        {
            MissionFactory factory = new MissionFactory();

            // Forty missions is more than the 16 last names, so later clients must come from pools
            // that were refilled or repeated.
            for (int i = 0; i < 40; i++)
                Assert.NotNull(factory.GenerateMission(-1).ClientNPC);
        }

        [Fact]
        public void Guard_one_liners_are_drawn_without_repeats_until_the_pool_is_used_up()
        {
            new GameObject("Bubbles").AddComponent<CommunicationBubbleFile>();

            int a = CommunicationBubbleFile.GetGuardMeetRandomID();
            int b = CommunicationBubbleFile.GetGuardMeetRandomID();
            int c = CommunicationBubbleFile.GetGuardMeetRandomID();

            // The two ids sum to 1, so the first two draws are 0 and 1 in some order: the pool
            // holds two lines and neither repeats.
            Assert.Equal(1, a + b);
            // After both ids are used, the third draw is again 0 or 1.
            Assert.InRange(c, 0, 1);
            // An id gives the guard's line key followed by its answer key.
            Assert.Equal(new[] { "BUBBLE_GUARD_MEET_2", "BUBBLE_GUARD_MEET_2_ANSWER" }, CommunicationBubbleFile.GetGuardMeet(1));
            // Id 2 is past the end of the two-line pool and gives null.
            Assert.Null(CommunicationBubbleFile.GetGuardMeet(2));
        }

        [Fact]
        public void Ui_text_gets_the_story_names_and_the_gender_forms()
        {
            LocalizationKey keys = new GameObject("Keys").AddComponent<LocalizationKey>();
            keys.mentorName.keyword = "%MentorName";
            keys.MentorGender.keyword = "%MentorGender";
            keys.mentorName.value = "Theo";
            // isMale true picks the first option inside the brackets; false would pick the one
            // after the semicolon.
            keys.MentorGender.isMale = true;

            Text text = new GameObject("Label").AddComponent<Text>();
            text.text = "%MentorName says %MentorGender[he;she] is ready.";
            // Translate rewrites the Text on its own GameObject: "%MentorName" becomes "Theo" and
            // "%MentorGender[he;she]" becomes "he".
            text.gameObject.AddComponent<LocalizationKeyReplace>().Translate();

            Assert.Equal("Theo says he is ready.", text.text);

            // the tag is found by its keyword: a percent sign before it or a keyword with no
            // closing bracket leaves the other words as they are
            text.text = "100% sure, %MentorName says %MentorGender[he;she] is ready.";
            text.GetComponent<LocalizationKeyReplace>().Translate();
            Assert.Equal("100% sure, Theo says he is ready.", text.text);
            text.text = "Ask %MentorGender.";
            text.GetComponent<LocalizationKeyReplace>().Translate();
            Assert.Equal("Ask %MentorGender.", text.text);
        }

        static ExternalFilesManager Lexicons(params string[] files)
        {
            GameObject go = new GameObject("ExternalFiles");
            // The object stays inactive while languages and files are set. In Unity, components
            // added to an inactive object do not run Awake until it is activated, so loading waits
            // for the full setup.
            go.SetActive(false);
            ExternalFilesManager manager = go.AddComponent<ExternalFilesManager>();
            manager.languages = new[] { new ExternalFilesManager.Language { name = "english", folder = "en_US" }, new ExternalFilesManager.Language { name = "french", folder = "fr_FR" } };
            // The folder starts as en_US, so English text loads first.
            manager.fileFolder = "en_US";
            foreach (string file in files)
                go.AddComponent<ExternalFile>().fileName = file;
            // Activation runs the manager and each ExternalFile after all fields are in place.
            go.SetActive(true);
            return manager;
        }

        [Fact]
        public void Game_state_machine_refuses_a_skipped_step_and_raises_each_state_event()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            List<string> raised = new List<string>();
            // The handlers are kept in variables so the finally block can remove the same
            // delegates; static events would otherwise keep them into later tests.
            GameEvents.GameStateEvent loading = () => raised.Add("loading"), started = () => raised.Add("started"), ended = () => raised.Add("ended");
            GameEvents.GameLoading += loading;
            GameEvents.GameStarted += started;
            GameEvents.GameEnded += ended;
            try
            {
                // From the start state, jumping straight to eGameStart is refused.
                Assert.False(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameStart));
                // These four steps, in this order, are each accepted.
                foreach (GameStateManager.EGameState state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad })
                    Assert.True(GameEvents.TriggerChangeGameState(state));
                // After eGameLoad, eGameStart is still refused, because eGameInitialize has not
                // run yet.
                Assert.False(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameStart));
                Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameInitialize));
                Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameStart));
                Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameEnd));

                // Only these three states have listeners here, and the events arrive in the same
                // order as the state changes.
                Assert.Equal(new[] { "loading", "started", "ended" }, raised);
                // The static instance keeps the last accepted state.
                Assert.Equal(GameStateManager.EGameState.eGameEnd, GameStateManager.instance.state);
            }
            finally
            {
                GameEvents.GameLoading -= loading;
                GameEvents.GameStarted -= started;
                GameEvents.GameEnded -= ended;
            }
        }

        [Fact]
        public void Tagged_text_follows_the_chosen_language()
        {
            ExternalFilesManager manager = Lexicons("IngameActions");
            Text label = new GameObject("Label").AddComponent<Text>();
            // The label is inactive while both the tag and the file are set, so the finder only
            // looks up text once it has both.
            label.gameObject.SetActive(false);
            label.gameObject.AddComponent<TaggedTextFinder>().textTag = "IG_INSTRUCTION_INPUTSPAM";
            label.gameObject.GetComponent<TaggedTextFinder>().selectedFile = "IngameActions";
            label.gameObject.SetActive(true);

            Assert.Equal("Press the button as fast as you can.", label.text);
            // A tag that is not found comes back as itself, not as null.
            Assert.Equal("NO_SUCH_TAG", ExternalFilesManager.FindTextFromTag("NO_SUCH_TAG"));

            // The test expects "French" to select the "french" language entry and the label that
            // is already showing to update without being enabled again.
            manager.ChosenLanguage = "French";

            Assert.Equal("Appuyez sur le bouton le plus vite possible.", label.text);
            Assert.Equal("Entrez les directions dans l'ordre.", ExternalFilesManager.FindTextFromTagInFile("IngameActions", "IG_INSTRUCTION_INPUTCOMBO"));
        }

        [Fact]
        public void Lobby_mission_is_built_from_the_narrative_data_with_translated_lines()
        {
            // Loads the Narrative file so the mission's dialog lines can be filled.
            Lexicons("Narrative");

            // With argument 1234, the test expects a Data_Scavenge mission.
            NarrativeMission mission = new MissionFactory().GenerateMission(1234);

            Assert.Equal(NarrativeMission.MissionTypeEnum.Data_Scavenge, mission.missionType);
            // The client's corporation is the same object as the client NPC's main corporation,
            // not a copy with the same name.
            Assert.Same(mission.ClientNPC.corpoMain, mission.ClientCorpo);
            Assert.NotEqual(mission.ClientCorpo.name, mission.TargetCorpo.name);
            Assert.Contains(mission.TargetCorpo.name, new[] { "Genethics", "C.L.A.W. Media", "LEXYK" });
            // Client ages fall from 18 to 47 inclusive.
            Assert.InRange(mission.ClientNPC.age, 18, 47);
            // Dialog lines keep their %tags; replacing them is MissionTagReplace's job, which the
            // chat test checks.
            Assert.Equal("%ClientName joined the channel.", mission.dialog.JoinChannel);
            Assert.Equal("Don't get caught, %PlayerName.", mission.dialog.outro);
            Assert.Contains(mission.dialog.Intro, new[] { "I need data from %TargetName. %DataObjective units, no less.", "%TargetName keeps files I want. Bring me %DataObjective units of data." });
        }

        [Fact]
        public void Story_background_is_the_same_for_the_same_seed_and_fills_the_name_keys()
        {
            new GameObject("Story").AddComponent<MainStoryDatabase>();
            LocalizationKey keys = new GameObject("Keys").AddComponent<LocalizationKey>();
            // The database and keys exist before generation, so the character can read story data
            // and write into the keys.
            NarrativeCharacterHandler handler = new GameObject("Narrative").AddComponent<NarrativeCharacterHandler>();

            // The same four arguments given twice must produce identical characters.
            NarrativeCharacter first = handler.GenerateCharacterFromSeed(1, 1, 0, 42);
            NarrativeCharacter again = handler.GenerateCharacterFromSeed(1, 1, 0, 42);
            // Writes the character's names and genders into the LocalizationKey above, which the
            // last two asserts read back.
            first.SetLocalizationKey();

            Assert.Equal(first.ToString(), again.ToString());
            Assert.Equal("MainPlot", first.storyMissionData.storyPlot);
            // The main corporation and the two side corporations are all different.
            Assert.Equal(3, new HashSet<string> { first.corpoMain.name, first.corpoSide1.name, first.corpoSide2.name }.Count);
            Assert.DoesNotContain("wife", first.damselRelationship);
            // Victim, antagonist and last friend are three distinct NPCs.
            Assert.Equal(3, new HashSet<NarrativeNPC> { first.Victim, first.Antagonist, first.LastFriend }.Count);
            Assert.Equal("Female", first.GetConditions("Player sex"));
            // A female player sets PlayerGender.isMale to false.
            Assert.False(keys.PlayerGender.isMale);
            Assert.Equal(first.mentor.gender == NarrativeNPC.GenderEnum.Male, keys.MentorGender.isMale);
        }

        [Fact]
        public void Chat_tags_become_the_mission_names()
        {
            // PlayerData's name is what %PlayerName turns into.
            new GameObject("Player").AddComponent<PlayerData>().playerName = "Nova";
            NarrativeMission mission = new NarrativeMission { ClientCorpo = new NarrativeCorpo("Genethics"), TargetCorpo = new NarrativeCorpo("LEXYK") };

            string line = new GameObject("Chat").AddComponent<MissionTagReplace>().ReplaceTags(mission, "%PlayerName, %ClientName wants %TargetName files.");

            // Each tag is replaced by its name wrapped in Unity rich-text bold tags, so
            // "%ClientName" becomes "<b>Genethics</b>".
            Assert.Equal("<b>Nova</b>, <b>Genethics</b> wants <b>LEXYK</b> files.", line);
        }

        [Fact]
        public void Scores_are_counted_per_role_kept_above_zero_and_graded_at_the_end()
        {
            ScoreManager score = new GameObject("Score").AddComponent<ScoreManager>();
            score.notationThreshold = new ScoreManager.NotationThreshold();
            // The thresholds are set before the step, when the score manager starts.
            FrameLoop.Step();

            score.UpdateLocalScore(ScoreManager.ScoreType.OpenDoor, Vector3.zero, NetPlayer.PCRole.Stealth);
            score.UpdateLocalScore(ScoreManager.ScoreType.CoopMiniGame, Vector3.zero, NetPlayer.PCRole.Hacker);
            // The trailing 4 is passed along with the failed door; after the coop game and this
            // fail, the hacker's net score is -50.
            score.UpdateLocalScore(ScoreManager.ScoreType.OpenDoorFail, Vector3.zero, NetPlayer.PCRole.Hacker, 4);
            // No role is given for the secret, so it goes to neither role's score.
            score.UpdateLocalScore(ScoreManager.ScoreType.Secret, Vector3.zero);

            Assert.Equal(50, score.StealthScore);
            Assert.Equal(-50, score.HackerScore);
            // The running total is 0 here even though stealth stands at +50, the hacker at -50,
            // and a secret was found.
            Assert.Equal(0, score.totalScore);

            score.missionComplete = true;
            // The final count only happens here, and it reads missionComplete, which has just been
            // set.
            ScoreManager.ComputeScore();

            // After the final count, the expected total is 1900, written as 100 plus 1800.
            Assert.Equal(100 + 1800, ScoreManager.GetTotalScore());
            Assert.Equal(19, ScoreManager.GetStealthTotalXP());
            Assert.Equal(ScoreManager.Notation.B, ScoreManager.GetNotation());
        }

        [Fact]
        public void Chatter_is_allowed_then_held_back_for_the_cooldown()
        {
            CommunicationManager talk = new GameObject("Talk").AddComponent<CommunicationManager>();
            // A probability of 1 means the random roll never blocks talk, so only the cooldown can
            // say no.
            talk.dialogProbalbility = 1f;
            talk.disableTime = 0.5f;

            Assert.True(CommunicationManager.CanTalk());
            // The call right after an allowed one is refused, because the cooldown has started.
            Assert.False(CommunicationManager.CanTalk());
            for (int i = 0; i < 40; i++)
                FrameLoop.Step(0.05f);
            Assert.True(CommunicationManager.CanTalk());
        }

        [Fact]
        public void Flavour_mails_are_drawn_once_each()
        {
            new GameObject("Mails").AddComponent<EmailItemManager>();
            HashSet<string> subjects = new HashSet<string>();
            for (int i = 0; i < 3; i++)
            {
                EmailItemManager.GlobalGenerateEmail();
                // Each generation overwrites the static instance's subject, so it is read after
                // every call.
                subjects.Add(EmailItemManager.instance.mailSubject);
            }

            // Three generations give three different subjects, so no mail repeats before the pool
            // runs out.
            Assert.Equal(new[] { "Door maintenance", "Password rotation", "Tonight's headline" }, new SortedSet<string>(subjects));
        }

        [Fact]
        public void Character_levels_up_from_cumulative_xp_and_the_roster_is_saved()
        {
            GameObject account = new GameObject("Account");
            account.AddComponent<CharacterSaveAndLoad>();
            PlayerAccount playerAccount = account.AddComponent<PlayerAccount>();
            playerAccount.progressionGO = new GameObject("Progression");
            ProgressionSettings settings = playerAccount.progressionGO.AddComponent<ProgressionSettings>();
            // In this test the thresholds add up: level 1 at 100 XP and level 2 at 100 + 200 = 300
            // XP.
            settings.XPToLevelUp = new[] { 100, 200 };
            settings.missionToNextStory = new[] { 3 };
            FrameLoop.Step();

            PlayerAccount.Character nova = new PlayerAccount.Character { name = "Nova", slotId = 1 };
            Assert.True(PlayerAccount.CreateAndAddCharacterAtID(nova));
            // A slot that is already filled is refused.
            Assert.False(PlayerAccount.CreateAndAddCharacterAtID(new PlayerAccount.Character { slotId = 1 }));
            PlayerAccount.SetSelectedCharacterLocal(nova);

            // 0 + 150 crosses the 100 threshold, so the call reports a level up.
            Assert.True(PlayerAccount.UpdateCharacterXP(150, true));
            // 150 + 100 = 250, which is still below 300, so there is no level up and the level
            // stays at 1.
            Assert.False(PlayerAccount.UpdateCharacterXP(100, true));
            Assert.Equal(1, nova.level);
            // Progress inside level 1 is (250 - 100) / 200 = 0.75.
            Assert.Equal(0.75f, PlayerAccount.GetCurrentLevelProgression(nova.xp), 3);
            Assert.Equal(3, PlayerAccount.GetNextStoryCount(nova));

            // Clearing the in-memory roster means the next check can only pass if the load below
            // reads the saved data.
            PlayerAccount.SetCharData(null);
            playerAccount.characterSave.LoadCharacters();
            // 250 shows the save includes the second XP update.
            Assert.Equal(250, PlayerAccount.GetCharactersByID(1).xp);
        }

        /// <summary>
        /// The same order the state-machine test shows being accepted, this time through
        /// eGameStart.
        /// </summary>
        static readonly GameStateManager.EGameState[] ToGameStart =
        {
            GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart, GameStateManager.EGameState.eLobbyEnd,
            GameStateManager.EGameState.eGameLoad, GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart,
        };

        // A pool of networked volumes on the host's managers object, filled when the game starts.
        GameObject HostManagers<TPool>(Action<TPool> setup) where TPool : Component
        {
            m_host = new GameObject("Host").AddComponent<UnityEngine.Networking.NetworkManager>();
            m_host.networkPort = 0;
            // No player object is made for the host connection; the tests spawn only the objects
            // they need.
            m_host.autoCreatePlayer = false;
            Assert.NotNull(m_host.StartHost());
            GameObject managers = new GameObject("Managers");
            // A NetworkIdentity is needed before NetworkServer.Spawn can spawn the object.
            managers.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            // The test's setup fills in the pool before the spawn, so the spawned object already
            // carries its settings.
            setup(managers.AddComponent<TPool>());
            UnityEngine.Networking.NetworkServer.Spawn(managers);
            managers.AddComponent<GameStateManager>();
            // The state manager is added after the spawn, then run through to eGameStart, when the
            // pool fills.
            foreach (GameStateManager.EGameState state in ToGameStart)
                Assert.True(GameEvents.TriggerChangeGameState(state));
            FrameLoop.Step();
            return managers;
        }

        [Fact]
        public void Noise_volume_is_spawned_at_the_source_with_the_default_size()
        {
            GameObject managers = HostManagers<dradelin.Engine.Actors.Sense.NoiseVolumePool>(pool =>
            {
                // A single pooled volume is enough for one spawn.
                pool.poolSize = 1;
                pool.prefabNoiseVolume = new GameObject("Noise");
                pool.prefabNoiseVolume.AddComponent<UnityEngine.Networking.NetworkIdentity>();
                pool.prefabNoiseVolume.AddComponent<dradelin.Engine.Actors.Sense.NoiseVolume>();
            });
            // A 6-unit diameter is the default size the spawned volume must take.
            managers.AddComponent<NoiseVolumeSpawner>().defaultDiameter = 6f;
            GameObject phone = new GameObject("Phone");
            phone.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            phone.AddComponent<dradelin.Engine.Objects.NetNode>();
            phone.transform.position = new Vector3(3f, 1f, 4f);
            // The source is spawned on the server and a frame is stepped before the noise is
            // requested.
            UnityEngine.Networking.NetworkServer.Spawn(phone);
            FrameLoop.Step();

            NoiseVolumeSpawner.SpawnSoundvolume(phone.transform);
            FrameLoop.Step();

            // The prefab is named "Noise" and carries its own NoiseVolume, so it is skipped to
            // find the pooled one.
            var noise = Array.Find(UnityEngine.Object.FindObjectsOfType<dradelin.Engine.Actors.Sense.NoiseVolume>(), v => v.name != "Noise");
            Assert.True(noise.enabled);
            // The volume takes the source's x and z but sits at y 0, not at the source's y of 1.
            Assert.Equal(new Vector3(3f, 0f, 4f), noise.transform.position);
            // The x and z of maxSize are 3, half of the 6 diameter, and the height is 0.1.
            Assert.Equal(new Vector3(3f, 0.1f, 3f), noise.maxSize);
        }

        [Fact]
        public void Hack_trace_goes_out_along_each_link_but_the_malus()
        {
            GameObject managers = HostManagers<ImprintVolumePool>(pool =>
            {
                // Three pooled volumes; the asserts count how many are still free after the trace.
                pool.poolSize = 3;
                pool.prefabImprintVolume = new GameObject("Imprint");
                pool.prefabImprintVolume.AddComponent<UnityEngine.Networking.NetworkIdentity>();
                pool.prefabImprintVolume.AddComponent<dradelin.Engine.Actors.Sense.ImprintVolume>();
            });
            managers.AddComponent<dradelin.Game.Utility.Layers>();
            // SpawnMalus 1 takes one link out of the count that gets a volume.
            managers.AddComponent<ImprintVolumeSpawer>().SpawnMalus = 1;
            var grid = new GameObject("Grid").AddComponent<dradelin.Engine.Objects.NetGrid>();
            var nodes = new List<dradelin.Engine.Objects.NetNode>();
            foreach (Vector3 at in new[] { Vector3.zero, new Vector3(4f, 0f, 0f), new Vector3(0f, 0f, 4f) })
            {
                GameObject go = new GameObject("PC");
                go.AddComponent<UnityEngine.Networking.NetworkIdentity>();
                go.transform.position = at;
                nodes.Add(go.AddComponent<dradelin.Engine.Objects.NetNode>());
                // Each node's pin visual is its own transform.
                nodes[nodes.Count - 1].netPinVisual = go.transform;
            }
            dradelin.Engine.Objects.NetSubGrid.CreateNetLink(nodes[0], nodes[1], grid);
            // Node 0 is linked to both other nodes, so the trace has two links to follow.
            dradelin.Engine.Objects.NetSubGrid.CreateNetLink(nodes[0], nodes[2], grid);
            FrameLoop.Step();

            ImprintVolumeSpawer.SpawnImprintVolume(nodes[0]);

            ImprintVolumePool imprints = managers.GetComponent<ImprintVolumePool>();
            // Two links minus the malus of 1 uses one volume, so 3 - 1 = 2 remain free and the
            // third request gets null.
            Assert.NotNull(imprints.GetFreeImprintVolume());
            Assert.NotNull(imprints.GetFreeImprintVolume());
            Assert.Null(imprints.GetFreeImprintVolume());
        }

        [Fact]
        public void Tutorial_trigger_fires_its_event_once_after_enough_activations_and_its_delay()
        {
            dradelin.Game.Cinematics.TutorialTrigger trigger = new GameObject("Trigger").AddComponent<dradelin.Game.Cinematics.TutorialTrigger>();
            trigger.activationNeeded = 2;
            trigger.delay = 0.5f;
            trigger.activeOnce = true;
            trigger.triggerEvent = new UnityEngine.Events.UnityEvent();
            int fired = 0;
            trigger.triggerEvent.AddListener(() => fired++);

            trigger.TriggerEvent();
            // One activation of the two needed: no event fires, however long the wait.
            FrameLoop.Step(0.6f);
            Assert.Equal(0, fired);
            trigger.TriggerEvent();
            // The second activation starts the 0.5 s delay; 0.3 s is not enough yet.
            FrameLoop.Step(0.3f);
            Assert.Equal(0, fired);
            FrameLoop.Step(0.3f);
            // 0.3 + 0.3 = 0.6 s is past the delay, so the event fires once.
            Assert.Equal(1, fired);
            trigger.TriggerEvent();
            FrameLoop.Step(0.6f);
            // activeOnce stops any further firing after the first.
            Assert.Equal(1, fired);
        }
    }
}
