using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.AI;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.Sense;
using dradelin.Engine.Utility;
using dradelin.Game;
using dradelin.Game.AI.NPC;
using dradelin.Game.Actors.NPC.Sense;
using static Game.Tests.Scenes;

namespace Game.Tests
{
    // A guard action for the planner tests: it needs one world-state flag and makes another true,
    // and is done once performed. The performed ones are logged by label, in order.
    public class TestGuardAction : GoapAction
    {
        public static readonly List<string> performed = new List<string>();
        string m_label;
        bool m_done;
        public void Setup(string label, string pre, string effect, float actionCost)
        {
            m_label = label;
            AddPrecondition(pre, true);
            AddEffect(effect, true);
            cost = actionCost;
        }
        public override void Reset() { m_done = false; }
        public override bool IsDone() { return m_done; }
        public override bool CheckProceduralPrecondition(GameObject agent) { return true; }
        public override bool RequiresInRange() { return false; }
        public override bool Perform(GameObject agent) { performed.Add(m_label); m_done = true; return true; }
    }

    // Marks the smoke bomb instance a skill creates from its prefab.
    public class SmokeMarker : MonoBehaviour
    {
        public static SmokeMarker last;
        void Awake() { last = this; }
    }

    // The actors: guards' brains and senses, scanners, skills, the hacker's traces.
    [Collection("Engine")]
    public class ActorTests : EngineTests
    {
        public ActorTests() { Host(); }

        static T Guard<T>(string name) where T : NPCAI
        {
            var go = new GameObject(name);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ActorInteraction>();
            return go.AddComponent<T>();
        }

        static NPCGuardAI GuardWithBrain(params (string label, string pre, string effect, float cost)[] actions)
        {
            TestGuardAction.performed.Clear();
            var ai = Guard<NPCGuardAI>("Guard");
            var agent = ai.gameObject.AddComponent<NPCGuardAgent>();
            agent.brainActions = new GameObject("Brain");
            foreach (var a in actions)
                agent.brainActions.AddComponent<TestGuardAction>().Setup(a.label, a.pre, a.effect, a.cost);
            NetworkServer.Spawn(ai.gameObject);
            FrameLoop.Step();
            return ai;
        }

        // An alerted guard plans toward catchIntruder from its world state: the two-step way (cost 2)
        // wins over the single costly step (cost 5), and the agent runs the steps in order.
        [Fact]
        public void AlertedGuardRunsTheCheapestPlanToCatchTheIntruder()
        {
            var ai = GuardWithBrain(("Aim", "hasTarget", "targetAimed", 1f), ("Catch", "targetAimed", "catchIntruder", 1f),
                                    ("Tackle", "hasTarget", "catchIntruder", 5f));
            Assert.Empty(TestGuardAction.performed);

            ai.Alerted = true;
            for (int i = 0; i < 3; i++) FrameLoop.Step();

            Assert.Equal(new[] { "Aim", "Catch" }, TestGuardAction.performed);
            Assert.True(ai.Alerted);
        }

        // No chain of the guard's actions reaches the goal: the plan fails and the guard drops its alert.
        [Fact]
        public void GuardWithoutAPlanDropsItsAlert()
        {
            var ai = GuardWithBrain(("Aim", "hasTarget", "targetAimed", 1f));
            ai.Alerted = true;
            FrameLoop.Step();

            Assert.Empty(TestGuardAction.performed);
            Assert.False(ai.Alerted);
        }

        // A guard whose hearing is fed by a SenseVolume (a trigger sphere of radius 3 on a child), and a
        // noise wave switched on x units away, as RpcSpawnNoiseVolume places and enables it.
        static NPCHearing GuardHearingNoiseAt(float x)
        {
            var ai = Guard<NPCGuardAI>("Guard");
            var hearing = ai.gameObject.AddComponent<NPCHearing>();
            var ears = new GameObject("Ears");
            ears.transform.parent = ai.transform;
            var earsCollider = ears.AddComponent<SphereCollider>();
            earsCollider.isTrigger = true;
            earsCollider.radius = 3f;
            ears.AddComponent<SenseVolume>().Sensor = hearing;
            NetworkServer.Spawn(ai.gameObject);

            var noise = new GameObject("Noise");
            noise.transform.position = new Vector3(x, 0f, 0f);
            noise.AddComponent<SphereCollider>().isTrigger = true;
            noise.AddComponent<Rigidbody>();
            noise.AddComponent<NetworkIdentity>();
            var volume = noise.AddComponent<NoiseVolume>();
            FrameLoop.Step();
            volume.enabled = true;
            FrameLoop.Step();
            FrameLoop.Step();
            return hearing;
        }

        // The noise wave reaches the guard's hearing through the sense volume: the guard records where
        // it heard it and is alerted.
        [Fact]
        public void NoiseInsideTheHearingVolumeAlertsTheGuard()
        {
            NPCHearing hearing = GuardHearingNoiseAt(1f);

            Assert.True(hearing.GetComponent<NPCAI>().Alerted);
            Assert.Equal(new Vector3(1f, 0f, 0f), hearing.PersonalLastSighting);
        }

        // Inside the volume but beyond the hearing distance (2): nothing is heard.
        [Fact]
        public void NoiseBeyondTheHearingDistanceIsNotHeard()
        {
            NPCHearing hearing = GuardHearingNoiseAt(2.5f);

            Assert.False(hearing.GetComponent<NPCAI>().Alerted);
            Assert.True(LastPlayerSighting.IsInvalid(hearing.PersonalLastSighting));
        }

        // A scanner taken down (by the stealth agent or a smoke bomb): its senses and movement go off for
        // autoReactivationDelay seconds, then come back with its alert cleared.
        [Fact]
        public void TakenDownScannerSensesNothingUntilItReactivates()
        {
            var scanner = Guard<NPCScannerAI>("Scanner");
            var go = scanner.gameObject;
            go.AddComponent<Rigidbody>();
            var controller = go.AddComponent<ActorController>();
            go.AddComponent<dradelin.Game.Actors.NPC.NPCScannerMovement>();
            var view = go.AddComponent<NPCNetView>();
            var takedown = go.AddComponent<NPCScannerDeactivation>();
            takedown.autoReactivationDelay = 1f;
            NetworkServer.Spawn(go);
            FrameLoop.Step();
            scanner.Alerted = true;

            takedown.DeactivateTemporarily();
            FrameLoop.Step(0.1f);
            Assert.True(takedown.deactivated);
            Assert.False(view.enabled);
            Assert.False(controller.Movement.enabled);

            for (int i = 0; i < 12; i++) FrameLoop.Step(0.1f);
            Assert.False(takedown.deactivated);
            Assert.True(view.enabled);
            Assert.True(controller.Movement.enabled);
            Assert.False(scanner.Alerted);
        }

        // Taken down while it holds a target, with no hacker in the game, the scanner still comes back.
        [Fact]
        public void ScannerTakenDownWithATargetAndNoHackerReactivates()
        {
            var scanner = Guard<NPCScannerAI>("Scanner");
            var go = scanner.gameObject;
            go.AddComponent<Rigidbody>();
            var controller = go.AddComponent<ActorController>();
            go.AddComponent<dradelin.Game.Actors.NPC.NPCScannerMovement>();
            var takedown = go.AddComponent<NPCScannerDeactivation>();
            takedown.autoReactivationDelay = 1f;
            NetworkServer.Spawn(go);
            FrameLoop.Step();
            var agent = new GameObject("Agent");
            agent.AddComponent<NetworkIdentity>();
            NetworkServer.Spawn(agent);
            scanner.NetworkacquiredTarget = agent;
            Assert.NotNull(scanner.AcquiredTarget);

            takedown.DeactivateTemporarily();
            FrameLoop.Step(0.1f);
            Assert.True(takedown.deactivated);
            for (int i = 0; i < 12; i++) FrameLoop.Step(0.1f);
            Assert.False(takedown.deactivated);
            Assert.True(controller.Movement.enabled);
        }

        // The trace of a hack runs along the link at its speed, and once at the end goes back to the pool
        // it came from, ready for the next hack.
        [Fact]
        public void ImprintVolumeRunsAlongTheLinkThenReturnsToItsPool()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<NetworkIdentity>();
            var pool = managers.AddComponent<ImprintVolumePool>();
            pool.poolSize = 1;
            pool.prefabImprintVolume = new GameObject("Imprint");
            pool.prefabImprintVolume.AddComponent<NetworkIdentity>();
            pool.prefabImprintVolume.AddComponent<ImprintVolume>().speed = 2f;
            NetworkServer.Spawn(managers);
            managers.AddComponent<GameStateManager>();
            foreach (var state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                                          GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                                          GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            FrameLoop.Step();

            ImprintVolume volume = pool.GetFreeImprintVolume();
            Assert.NotNull(volume);
            Assert.Null(pool.GetFreeImprintVolume());
            var start = new GameObject("Node");
            volume.SpawnImprintVolume(start, Vector3.zero, new[] { Vector3.zero, new Vector3(2f, 0f, 0f), new Vector3(2f, 0f, 2f) }, 4f, false);

            for (int i = 0; i < 2; i++) FrameLoop.Step(0.25f);
            Assert.Equal(new Vector3(1f, 0f, 0f), volume.transform.position);
            for (int i = 0; i < 4; i++) FrameLoop.Step(0.25f);
            Assert.Equal(new Vector3(2f, 0f, 1f), volume.transform.position);
            Assert.Same(start, ((dradelin.Game.Actors.PC.IPCImprint)volume).startGameObject);
            Assert.Null(pool.GetFreeImprintVolume());

            for (int i = 0; i < 2; i++) FrameLoop.Step(0.25f);
            Assert.False(volume.enabled);
            Assert.Same(volume, pool.GetFreeImprintVolume());
        }

        // A sweeping radar turns toward its first waypoint's angle, then back toward the second one.
        [Fact]
        public void SweepingRadarTurnsBackAndForthBetweenItsWaypoints()
        {
            var radar = new GameObject("Radar").AddComponent<RotationMovement>();
            radar.rotationType = RotationMovement.RotationType.Sweeping;
            radar.speed = 90f;
            radar.SweepingWaypoint = new[] { new Vector3(0f, 45f, 0f), new Vector3(0f, 315f, 0f) };

            FrameLoop.Step(0.25f);
            Assert.Equal(22.5f, radar.transform.localEulerAngles.y, 3);
            Assert.True(radar.clockwise);
            FrameLoop.Step(0.25f);
            Assert.Equal(45f, radar.transform.localEulerAngles.y, 3);
            FrameLoop.Step(0.25f);
            Assert.Equal(22.5f, radar.transform.localEulerAngles.y, 3);
            Assert.False(radar.clockwise);
            for (int i = 0; i < 3; i++) FrameLoop.Step(0.25f);
            Assert.Equal(315f, radar.transform.localEulerAngles.y, 3);
        }

        // The smoke bomb, fired on every peer through PCAction.RpcActivateSkill: its smoke shows at the
        // player and goes after smokeDuration.
        [Fact]
        public void SmokeBombShowsItsSmokeForItsDuration()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            var player = new GameObject("Stealth");
            player.transform.position = new Vector3(3f, 0f, 4f);
            var skillObject = new GameObject("Skills");
            skillObject.transform.parent = player.transform;
            var smokePrefab = new GameObject("Smoke");
            smokePrefab.AddComponent<SmokeMarker>();
            var skill = skillObject.AddComponent<dradelin.Game.Skills.SkillSmokeBomb>();
            skill.skillID = 7;
            skill.smokeDuration = 1f;
            skill.stealthSmokeBombPrefab = smokePrefab;
            skill.hackerSmokeBombPrefab = smokePrefab;
            player.AddComponent<NetworkIdentity>();
            var action = player.AddComponent<dradelin.Engine.Actors.PC.PCAction>();
            action.role = dradelin.Game.Networking.NetPlayer.PCRole.Stealth;
            player.AddComponent<PCController>();
            foreach (var state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                                          GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                                          GameStateManager.EGameState.eGameInitialize, GameStateManager.EGameState.eGameStart })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            FrameLoop.Step();
            GameObject smoke = SmokeMarker.last.gameObject;
            Assert.NotSame(smokePrefab, smoke);
            Assert.False(smoke.activeSelf);

            action.RpcActivateSkill(7);
            Assert.True(smoke.activeSelf);
            Assert.Equal(player.transform.position, smoke.transform.position);
            for (int i = 0; i < 5; i++) FrameLoop.Step(0.25f);
            Assert.False(smoke.activeSelf);
        }

        // The stealth agent stands 2 units in front of a guard, inside its sight volume: through the
        // SenseVolume the guard's sight sees it, writes its position on the agent's LastPlayerSighting,
        // and the guard is alerted with the agent in sight as its target.
        [Fact]
        public void AgentInFrontOfAGuardIsSeenThroughItsSightVolume()
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            var agent = new GameObject("Stealth");
            agent.transform.position = new Vector3(0f, 0f, 2f);
            agent.AddComponent<NetworkIdentity>();
            var body = agent.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(1f, 2f, 1f);
            agent.AddComponent<Rigidbody>();
            var sighting = agent.AddComponent<LastPlayerSighting>();
            agent.AddComponent<dradelin.Game.Actors.PC.PCStealthAction>().role = dradelin.Game.Networking.NetPlayer.PCRole.Stealth;
            PlayerData.SetPlayerController(dradelin.Game.Networking.NetPlayer.PCRole.Stealth, agent.AddComponent<PCController>());

            var ai = Guard<NPCGuardAI>("Guard");
            var sight = ai.gameObject.AddComponent<NPCSight>();
            var eyes = new GameObject("Eyes");
            eyes.transform.parent = ai.transform;
            var eyesCollider = eyes.AddComponent<SphereCollider>();
            eyesCollider.isTrigger = true;
            eyesCollider.radius = 3f;
            eyes.AddComponent<SenseVolume>().Sensor = sight;
            NetworkServer.Spawn(ai.gameObject);
            NetworkServer.Spawn(agent);
            foreach (var state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                                          GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                                          GameStateManager.EGameState.eGameInitialize })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            FrameLoop.Step();
            FrameLoop.Step();

            Assert.Equal(agent.transform.position, sighting.Position);
            Assert.True(ai.Alerted);
            Assert.True(ai.HasTargetInSight);
            Assert.Same(agent, ai.AcquiredTarget);
        }

        // A scanner sent to a point runs there along its net path at the path's speed: the net movement
        // puts it exactly on each point the path hands over, keeping its height.
        [Fact]
        public void ScannerRunsToItsTargetAlongTheNetPath()
        {
            var scanner = Guard<NPCScannerAI>("Scanner");
            var go = scanner.gameObject;
            go.transform.position = new Vector3(0f, 0.5f, 0f);
            go.AddComponent<Seeker>();
            go.AddComponent<dradelin.Game.Actors.NPC.NPCScannerPath>().speed = 2f;
            go.AddComponent<Rigidbody>();
            go.AddComponent<dradelin.Game.Actors.NPC.NPCScannerMovement>();
            NetworkServer.Spawn(go);
            FrameLoop.Step(0.25f);

            scanner.ChangeTargetPosition(new Vector3(3f, 0f, 0f));
            Assert.Equal(new Vector3(3f, 0f, 0f), scanner.TargetPosition);
            float lastX = 0f;
            for (int i = 0; i < 12; i++)
            {
                FrameLoop.Step(0.25f);
                Assert.True(go.transform.position.x >= lastX && go.transform.position.x - lastX <= 0.5f + 1e-4f);
                lastX = go.transform.position.x;
            }
            Assert.Equal(new Vector3(3f, 0.5f, 0f), go.transform.position);
        }
    }
}
