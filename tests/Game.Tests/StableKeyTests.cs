using System.Collections.Generic;
using dradelin.Core;
using dradelin.Engine.PCG;
using dradelin.Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Keys, group keys and seeds made from names must be the same in every process (host and
    // client run apart, and a name's seed must give the same level on every run).
    [Collection("Engine")]
    public class StableKeyTests : EngineTests
    {
        [Fact]
        public void Cell_and_group_keys_sent_to_the_other_peer_are_found_from_the_names_alone()
        {
            var db = new Dictionary<int, Cell>();
            Cell root = new Cell(db, new Rect(0f, 0f, 10f, 10f));
            Cell room = Cell.CreateCell(db, root, "Room", false, false, new Rect(0f, 0f, 5f, 5f));
            room.instance = new GameObject(room.name);
            Transform modules = new GameObject("Modules").transform;
            modules.parent = room.instance.transform;

            // The other peer rebuilds the same names and hashes them itself.
            Assert.Same(room, db[room.instance.name.GetStableHashCode()]);
            Assert.Same(modules, room.instance.transform.Find("Modules".GetStableHashCode()));
        }

        [Fact]
        public void A_character_name_gives_the_same_procedural_seed_on_every_run()
        {
            PlayerData data = new GameObject("PlayerData").AddComponent<PlayerData>();
            data.playerName = "Ada";
            Assert.Equal(-1698454181, PlayerPrefs.GetInt("TempSeed"));
        }
    }
}
