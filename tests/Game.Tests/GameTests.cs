using System;
using System.IO;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Narrative;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Narrative, text files, account, scoring and the game managers (src/dradelin/Game and its
    // Narrative, ExternalFiles, Cinematics, Loot, FX folders). Engine state is static, so these run
    // one at a time.
    [Collection("Engine")]
    public class GameTests : IDisposable
    {
        static GameTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA")))
                Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
        }

        public GameTests() { FrameLoop.Reset(); }

        public void Dispose() { FrameLoop.Reset(); }

        [Fact]
        public void Story_database_finds_the_line_for_a_plot_mission_sequence_and_condition()
        {
            new GameObject("StoryDatabase").AddComponent<MainStoryDatabase>();

            Assert.Equal("Mentor", MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.interlocutor, "MainPlot", "1", "0"));
            Assert.Equal(new[] { "Count me in." }, MainStoryDatabase.SearchForStrings(MainStoryDatabase.DialogElements.dialog, "MainPlot", "1", "1", "player sex", "Female"));
            Assert.Null(MainStoryDatabase.SearchForString(MainStoryDatabase.DialogElements.dialog, "MainPlot", "1", "9"));
        }

        [Fact]
        public void Demo_mission_mail_is_generated_from_the_seed_with_its_tags_replaced()
        {
            PlayerPrefs.SetInt("TempSeed", 7);
            MissionGenerator generator = new GameObject("Mail").AddComponent<MissionGenerator>();
            MissionMailFiller filler = generator.gameObject.AddComponent<MissionMailFiller>();
            filler.MG = generator;
            filler.mailBody = new GameObject("Body").AddComponent<Text>();
            FrameLoop.Step();

            GeneratedGame mail = generator.generatedGame;
            Assert.Equal("TypeA", mail.missionType.Type);
            Assert.Equal(mail.ToString(), new GameObject("Again").AddComponent<MissionGenerator>().generatedGame.ToString());
            Assert.StartsWith("Hello " + mail.player.FirstName + ",\n" + mail.player.FirstName + ", a client", filler.mailBody.text);
            Assert.Contains(mail.mentor.Sex == "F" ? " she will be watching" : " he will be watching", filler.mailBody.text);
            Assert.DoesNotContain("%", filler.mailBody.text + mail.ToString());
        }

        [Fact]
        public void Species_name_is_an_initial_and_a_prefix_joined_to_a_suffix()
        {
            RandomNameGenerator names = new GameObject("Names").AddComponent<RandomNameGenerator>();
            names.Lastname = "";
            names.generationData = new RandomNameGenerator.Names { species = new System.Collections.Generic.List<RandomNameGenerator.SpeciesName> {
                new RandomNameGenerator.SpeciesName { race = NarrativeNPC.RaceEnum.fox, prefixes = Resources.Load<TextAsset>("Names/NameStart"), suffixes = Resources.Load<TextAsset>("Names/NameExt") } } };

            string name = RandomNameGenerator.GenerateCharacterFromRace(NarrativeNPC.RaceEnum.fox);

            Assert.Matches(@"^[A-Z]\. (Kor|Mal|Tri|Vex|Dun)(ek|an|ov|ira|ul|os)+$", name);
        }

        [Fact]
        public void Corporations_are_handed_out_once_each_before_any_repeats()
        {
            CorpoFactory corpos = new CorpoFactory();
            var names = new System.Collections.Generic.HashSet<string> { corpos.GenerateUnique().name, corpos.GenerateUnique().name, corpos.GenerateUnique().name };

            Assert.Equal(new[] { "C.L.A.W. Media", "Genethics", "LEXYK" }, new System.Collections.Generic.SortedSet<string>(names));
            Assert.Contains(corpos.GenerateUnique().name, names);
            Assert.NotEqual("LEXYK", corpos.GenerateOtherCorpo(new NarrativeCorpo("LEXYK")).name);
        }

        [Fact]
        public void Guard_one_liners_are_drawn_without_repeats_until_the_pool_is_used_up()
        {
            new GameObject("Bubbles").AddComponent<CommunicationBubbleFile>();

            int a = CommunicationBubbleFile.GetGuardMeetRandomID();
            int b = CommunicationBubbleFile.GetGuardMeetRandomID();
            int c = CommunicationBubbleFile.GetGuardMeetRandomID();

            Assert.Equal(1, a + b);
            Assert.InRange(c, 0, 1);
            Assert.Equal(new[] { "BUBBLE_GUARD_MEET_2", "BUBBLE_GUARD_MEET_2_ANSWER" }, CommunicationBubbleFile.GetGuardMeet(1));
            Assert.Null(CommunicationBubbleFile.GetGuardMeet(2));
        }

        [Fact]
        public void Ui_text_gets_the_story_names_and_the_gender_forms()
        {
            GameObject managers = new GameObject("Keys");
            managers.SetActive(false);
            LocalizationKey keys = managers.AddComponent<LocalizationKey>();
            // the keys as the Inspector holds them: every slot present, two with a keyword
            foreach (var field in typeof(LocalizationKey).GetFields())
                if (field.FieldType == typeof(LocalizationKey.LocalizationKeyword) || field.FieldType == typeof(LocalizationKey.LocalizationGenderKeyword))
                    field.SetValue(keys, Activator.CreateInstance(field.FieldType));
            keys.mentorName.keyword = "%MentorName";
            keys.MentorGender.keyword = "%MentorGender";
            managers.SetActive(true);
            keys.mentorName.value = "Theo";
            keys.MentorGender.isMale = true;

            Text text = new GameObject("Label").AddComponent<Text>();
            text.text = "%MentorName says %MentorGender[he;she] is ready.";
            text.gameObject.AddComponent<LocalizationKeyReplace>().Translate();

            Assert.Equal("Theo says he is ready.", text.text);
        }
    }
}
