/*
 * Checks the core's utility pieces: JSON save and load through DataStorage, input defaults and
 * remaps, player input names, scene labels, the name and mission generators, and a sine rotation
 * effect. Most tests fill a component's fields before it activates or starts, step the FrameLoop
 * when the component does its work at start, and then assert on the result. Text and input data
 * come from the test Resources.
 */
using System.Collections.Generic;
using System.IO;
using dradelin.Engine.Data;
using dradelin.Engine.Utility;
using dradelin.Game.Inputs;
using dradelin.Game.Utility;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The shared core: input defaults and remaps, save files, labels, name and mission generators,
    // effects. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class CoreTests : EngineTests
    {

        [Fact]
        public void DataStorage_saves_and_loads_back_a_json_file()
        {
            var inputs = new InputMap.Inputs();
            inputs.m_Axes.Add(new InputMap.InputAxis { name = "Use_P1", positiveButton = "joystick 1 button 0", joyNum = 1 });

            // A name used only by this test keeps the file apart from other saves.
            DataStorage.SaveToFile(inputs, StorageMethod.JSON, "CoreTestsSave");
            InputMap.Inputs loaded = DataStorage.LoadFromFile<InputMap.Inputs>(StorageMethod.JSON, "CoreTestsSave");

            // The file lands in persistentDataPath as the given name plus ".json".
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "CoreTestsSave.json")));
            Assert.Equal("joystick 1 button 0", loaded.GetPosButtonFromName("Use_P1"));
            Assert.Equal(1, loaded.GetJoystickNumberFromName("Use_P1"));
        }

        [Fact]
        public void DataStorage_load_of_a_missing_file_gives_nothing()
        {
            // Loading a file that does not exist returns null rather than throwing.
            Assert.Null(DataStorage.LoadFromFile<InputMap.Inputs>(StorageMethod.JSON, "CoreTestsNoSuchFile"));
        }

        [Fact]
        public void InputMap_loads_its_defaults_from_resources_and_remaps_a_button()
        {
            GameObject go = new GameObject("Input");
            // The object stays inactive while fileName and the remap are set, so both are in place
            // when activation loads the defaults.
            go.SetActive(false);
            InputMap map = go.AddComponent<InputMap>();
            map.fileName = "InputManager";
            // A remap matches on the button part only: Use_P1's "joystick 1 button 0" becomes
            // "joystick 1 button 3", and the joystick prefix is kept.
            map.mappedInputs = new List<InputMap.MappedInput> { new InputMap.MappedInput { defaultName = "button 0", modifiedName = "button 3" } };
            go.SetActive(true);

            Assert.NotNull(map.defaultInputs);
            Assert.Equal("joystick 1 button 0", map.defaultInputs.GetPosButtonFromName("Use_P1"));
            Assert.Equal("joystick 1 button 3", map.GetModifiedInput("Use_P1"));
            // A name whose button has no remap keeps its default button.
            Assert.Equal("joystick 2 button 1", map.GetModifiedInput("Cancel_P2"));
        }

        [Fact]
        public void InputHandler_names_the_keyboard_or_pad_inputs_of_a_player()
        {
            new GameObject("Managers").AddComponent<InputInterface>();
            InputHandler handler = new GameObject("Player").AddComponent<InputHandler>();

            // SetJoystick2 switches every input name to the _P2 set. SetKeyboard switches them to
            // the keyboard set, where rightHorizontal is an empty string.
            handler.SetJoystick2();
            Assert.Equal("Use_P2", handler.use);
            Assert.Equal("Minigame_Vertical_P2", handler.MinigameUp);

            handler.SetKeyboard();
            Assert.Equal("Use_Keyboard", handler.use);
            Assert.Equal("Minigame_Up_Keyboard", handler.MinigameUp);
            Assert.Equal(string.Empty, handler.rightHorizontal);
        }

        [Fact]
        public void Labels_are_found_across_the_scene_whatever_their_case()
        {
            // Labels are added through the component and through the GameObject extension, and
            // both ways are found by the lookups.
            new GameObject("Guard").AddComponent<Labels>().AddLabel("Enemy");
            GameObject other = new GameObject("Guard2");
            other.AddLabel("enemy");
            new GameObject("Crate").AddComponent<Labels>().AddLabel("loot");

            Assert.Same(other, Labels.FindWithLabel("ENEMY")); // the engine finds the newest first
            // The count is 2 because "loot" is not counted. A label that nothing carries gives
            // null, not an empty array.
            Assert.Equal(2, Labels.FindGameObjectsWithLabelCount("enemy"));
            Assert.Null(Labels.FindGameObjectsWithLabel("door"));
            Assert.True(other.HasLabel("Enemy"));
        }

        [Fact]
        public void NameGenerator_builds_a_name_from_the_text_files()
        {
            NameGenerator generator = new GameObject("Names").AddComponent<NameGenerator>();
            generator.startText = Resources.Load<TextAsset>("Names/NameStart");
            generator.extText = Resources.Load<TextAsset>("Names/NameExt");
            generator.Lastname = string.Empty;
            generator.GoodSuffixe = new List<string> { "ek" };
            generator.BadSuffixe = new List<string>();
            // One frame lets the generator start before CreateName runs. Lastname is set to empty
            // beforehand, so the assert sees only the new name.
            FrameLoop.Step();

            generator.CreateName();

            // "K. " then a start part ending in a consonant joined to an ending starting with a vowel.
            string[] parts = generator.Lastname.Split(' ');
            // The name splits on its single space into an initial and a surname.
            Assert.Equal(2, parts.Length);
            Assert.Matches("^[A-Z]\\.$", parts[0]);
            Assert.Matches("^(Kor|Mal|Dun|Sar|Vex)(ek|an|ov|ira|ul|os)+$", parts[1]);
        }

        [Fact]
        public void Char_MissionGenerate_picks_characters_and_a_mission_from_the_story_list()
        {
            Char_MissionGenerate missions = new GameObject("Missions").AddComponent<Char_MissionGenerate>();
            // The default story list is read during the first frame, and the expected values are
            // the entries of the test resource.
            FrameLoop.Step();

            Assert.Equal("Old Vex", missions.UrMentor);
            Assert.Equal("Pip", missions.UrSidekick);
            Assert.Equal("Nova", missions.UrSexy);
            Assert.Equal(1, missions.NbreMentor);
            Assert.Contains(missions.UrMission, new[] { "steal the prototype", "wipe the servers", "copy the ledger", "free the informant", "expose the director", "plant the bug" });
        }

        [Fact]
        public void Char_MissionGenerate_with_an_empty_story_list_gives_placeholder_characters()
        {
            Char_MissionGenerate missions = new GameObject("Missions").AddComponent<Char_MissionGenerate>();
            // An empty TextAsset replaces the list. CreateMissions is called directly, without a
            // frame, and gives "N.A." and zero counts.
            missions.CharacterList = new TextAsset();

            missions.CreateMissions();

            Assert.Equal("N.A.", missions.UrMentor);
            Assert.Equal(0, missions.NbreSexy);
        }

        [Fact]
        public void InputInterface_reads_a_remapped_pad_axis()
        {
            GameObject managers = new GameObject("Managers");
            // The object stays inactive so the map's fields are set before activation reads them.
            managers.SetActive(false);
            InputInterface input = managers.AddComponent<InputInterface>();
            InputMap map = managers.AddComponent<InputMap>();
            map.fileName = "InputManager";
            // Move_Horizontal_P1 is axis 0 (number 1) of pad 1; the player moved it to axis 4.
            map.mappedAxises = new List<InputMap.MappedAxis> { new InputMap.MappedAxis { AxisNumber = 1, modifiedAxisName = "axis 4" } };
            managers.SetActive(true);
            // The raw pad axis is set. GetAxis on the logical name reaches it only through the
            // remap.
            Input.SetAxis("joystick 1 axis 4", 0.75f);

            Assert.Equal(0.75f, input.GetAxis("Move_Horizontal_P1"));
            // An empty axis name reads as 0.
            Assert.Equal(0f, input.GetAxis(string.Empty));
        }

        [Fact]
        public void SineRotateModifier_swings_the_object_around_y()
        {
            GameObject sign = new GameObject("Sign");
            dradelin.Engine.Effects.SineRotateModifier wobble = sign.AddComponent<dradelin.Engine.Effects.SineRotateModifier>();
            // One swing per second, 30 degrees either side.
            wobble.period = 1f;
            wobble.magnitude = 30f;
            // A quarter of a period: the swing is at its widest.
            for (int i = 0; i < 15; i++)
                FrameLoop.Step(1f / 60f);

            // 15 frames of 1/60 s make 0.25 s. sin(2π × 0.25) = 1, which gives 30 degrees,
            // compared to one decimal place.
            Assert.Equal(30f, sign.transform.localEulerAngles.y, 1);
        }
    }
}
