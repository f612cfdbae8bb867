using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.Sense;
using dradelin.Engine.Level;
using dradelin.Game;
using dradelin.Game.AI.NPC;
using dradelin.Game.Actors.NPC.GuardGoap;
using dradelin.Game.Actors.PC;
using dradelin.Game.Level;
using dradelin.Game.Networking;
using dradelin.Game.Skills;
using dradelin.Game.Utility;
using static Game.Tests.PlayerActorsTests;

namespace Game.Tests
{
    // The guards' GOAP actions: a guard walks its patrol, goes to look where it heard the agent, and one that
    // acquired the stealth agent chases, catches and escorts him; a smoke bomb stuns it while the smoke lasts.
    [Collection("Engine")]
    public class GuardTests : EngineTests
    {
        readonly List<(PCController player, ActorController guard)> m_caught = new List<(PCController, ActorController)>();

        public GuardTests() { GameEvents.PlayerCaught += RecordCaught; }

        public override void Dispose()
        {
            GameEvents.PlayerCaught -= RecordCaught;
            base.Dispose();
        }

        void RecordCaught(PCController player, ActorController guard) { m_caught.Add((player, guard)); }

        // A guard set up as the game's guard (AI, brain, path, movement), with its other parts, spawned by
        // the server.
        internal static NPCGuardAI Guard(Action<GameObject> addParts = null)
        {
            var go = new GameObject("Guard");
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<ActorInteraction>();
            var ai = go.AddComponent<NPCGuardAI>();
            go.AddComponent<ActorController>();
            go.AddComponent<NetActorPath>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<ActorMovement>();
            go.AddComponent<NPCGuardAgent>();
            if (addParts != null) addParts(go);
            NetworkServer.Spawn(go);
            return ai;
        }

        // The guard's sense, fed by a trigger sphere of the given radius on a child of the guard.
        internal static void Sense(GameObject guard, IActorSense sense, float radius)
        {
            var volume = new GameObject("Volume");
            volume.transform.parent = guard.transform;
            var sphere = volume.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = radius;
            volume.AddComponent<SenseVolume>().Sensor = sense;
        }

        // A host whose local player is the stealth agent (with his other parts), standing z units in front
        // of a guard (with its other parts) that has a sight volume of radius 10, after game init.
        static (PCController agent, NPCGuardAI guard) AgentInFrontOfAGuard(float z, Action<GameObject> agentParts = null,
                                                                            Action<GameObject> guardParts = null)
        {
            new GameObject("Managers").AddComponent<GameStateManager>();
            var net = new GameObject("Net").AddComponent<NetworkManager>();
            net.autoCreatePlayer = false;
            Assert.NotNull(net.StartHost());

            var agent = new GameObject("Stealth");
            agent.transform.position = new Vector3(0f, 0f, z);
            agent.AddComponent<NetworkIdentity>();
            var body = agent.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 1f, 0f);
            body.size = new Vector3(1f, 2f, 1f);
            agent.AddComponent<Rigidbody>();
            agent.AddComponent<LastPlayerSighting>();
            agent.AddComponent<PCStealthAction>().role = NetPlayer.PCRole.Stealth;
            if (agentParts != null) agentParts(agent);
            var agentCtrl = agent.AddComponent<PCController>();
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, agentCtrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], agent, 0));

            var ai = Guard(go =>
            {
                Sense(go, go.AddComponent<NPCSight>(), 10f);
                if (guardParts != null) guardParts(go);
            });
            foreach (var state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                                          GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                                          GameStateManager.EGameState.eGameInitialize })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            return (agentCtrl, ai);
        }

        // The guard's patrol as the level gives it at init (GameZone.InitWaypoints): the guard stands in a
        // room whose waypoints are at the given points, and starts on the first.
        static Transform[] Patrol(NPCGuardAI guard, params Vector3[] points)
        {
            var room = new GameObject("Room").AddComponent<RoomGameZone>();
            room.waypoints = points.Select(p => new GameObject("Waypoint").transform).ToArray();
            for (int i = 0; i < points.Length; i++)
                room.waypoints[i].position = points[i];
            guard.transform.parent = room.transform;
            GameZone.InitWaypoints(guard);
            return room.waypoints;
        }

        // Seen 8 units away, out of aiming range (4), the agent is acquired: the guard plans to catchIntruder
        // and runs at him along its path, and once he is in its sight within aiming range it catches him:
        // the game's PlayerCaught names the agent and this guard. Then the guard escorts him.
        [Fact]
        public void GuardThatAcquiredTheAgentRunsToHimAndCatchesHim()
        {
            var (agent, guard) = AgentInFrontOfAGuard(8f);
            var escorted = new List<ActorController>();
            GameEvents.GamePlayerAndActorEvent recordEscorted = (player, npc) => { if (player == agent) escorted.Add(npc); };
            GameEvents.PlayerEscorted += recordEscorted;
            try
            {
                for (int i = 0; i < 300 && m_caught.Count == 0; i++) FrameLoop.Step(0.05f);
                FrameLoop.Step(0.05f);
            }
            finally
            {
                GameEvents.PlayerEscorted -= recordEscorted;
            }

            var guardCtrl = guard.GetComponent<ActorController>();
            Assert.NotEmpty(m_caught);
            Assert.All(m_caught, c => { Assert.Same(agent, c.player); Assert.Same(guardCtrl, c.guard); });
            Assert.Same(agent.gameObject, guard.AcquiredTarget);
            float distance = Vector3.Distance(guard.transform.position, agent.transform.position);
            Assert.InRange(distance, 0f, 4f);
            Assert.NotEmpty(escorted);
            Assert.All(escorted, npc => Assert.Same(guardCtrl, npc));
        }

        // An agent already caught (in jail, or held by another guard) is not the guard's to catch: seeing him
        // it finds no plan, so it neither runs at him nor catches him.
        [Fact]
        public void AGuardDoesNotCatchAnAgentAlreadyCaught()
        {
            var (agent, guard) = AgentInFrontOfAGuard(8f);
            FrameLoop.Step(0.05f);
            agent.actions.caught = true;
            for (int i = 0; i < 20; i++) FrameLoop.Step(0.05f);

            Assert.Empty(m_caught);
            Assert.Equal(Vector3.zero, guard.transform.position);
        }

        // With nobody in sight, a guard walks the waypoints of its patrol in turn, the first again after the
        // last: it goes on to the next one each time it reaches one.
        [Fact]
        public void AGuardWalksItsWaypointsInTurn()
        {
            var (agent, guard) = AgentInFrontOfAGuard(30f);
            Transform[] waypoints = Patrol(guard, Vector3.zero, new Vector3(4f, 0f, 0f), new Vector3(4f, 0f, -4f));
            var next = new List<int>();
            for (int i = 0; i < 300 && next.Count < 4; i++)
            {
                int index = guard.CurrentWaypointIndex;
                FrameLoop.Step(0.05f);
                if (guard.CurrentWaypointIndex != index)
                {
                    next.Add(guard.CurrentWaypointIndex);
                    Near(waypoints[index].position, guard.transform.position, 0.25f);
                }
            }

            Assert.Equal(new[] { 1, 2, 0, 1 }, next);
            Assert.False(guard.Alerted);
        }

        // The agent runs up behind a patrolling guard that does not see him: the guard hears him, goes where
        // it heard him, looks there for seekDuration, then goes back to its patrol.
        [Fact]
        public void AGuardGoesWhereItHeardTheRunningAgentAndBackToItsPatrol()
        {
            Managers();
            PCController agent = StealthAgent(NoisePool);
            var guard = Guard(go => Sense(go, go.AddComponent<NPCHearing>(), 3f));
            Transform[] waypoints = Patrol(guard, new Vector3(2f, 0f, 0f), new Vector3(10f, 0f, 0f));
            StartGame();
            Input.mousePosition = new Vector3(960f, 540f, 0f);
            Click();
            Click();
            Assert.True(((PCStealthAction)agent.actions).isRunning);

            Scenes.StepUntil(() => guard.Alerted);
            Assert.True(guard.Alerted);
            Assert.Null(guard.AcquiredTarget);
            Scenes.StepUntil(() => guard.Suspicious);
            Near(ActorPath.OnGroundPosition(guard.Hearing.PersonalLastSighting), guard.transform.position, 0.25f);
            float looking = Time.time;
            Scenes.StepUntil(() => !guard.Alerted);
            Assert.InRange(Time.time - looking, guard.GetComponent<SeekAction>().seekDuration, guard.GetComponent<SeekAction>().seekDuration + 0.1f);
            Scenes.StepUntil(() => guard.CurrentWaypointIndex == 0);
            Near(waypoints[1].position, guard.transform.position, 0.25f);
        }

        // The agent caught by a guard throws his smoke bomb: the guard is stunned and leaves him be while the
        // smoke lasts (the skill's smokeDuration); when it clears, the guard stands up and catches him again.
        [Fact]
        public void AGuardStunnedByASmokeBombRecoversWhenTheSmokeClears()
        {
            SkillSmokeBomb bomb = null;
            var (agent, guard) = AgentInFrontOfAGuard(2f, go =>
            {
                var smoke = new GameObject("Smoke");
                var cloud = smoke.AddComponent<SphereCollider>();
                cloud.isTrigger = true;
                cloud.radius = 2f;
                smoke.AddComponent<SmokeBombActivation>().isStealth = true;
                smoke.SetActive(false);
                bomb = Child(go, "Skills").AddComponent<SkillSmokeBomb>();
                bomb.stealthSmokeBombPrefab = smoke;
            }, go =>
            {
                GameStateManager.instance.gameObject.AddComponent<Layers>();
                GameStateManager.instance.gameObject.AddComponent<HashIDs>();
                go.layer = Layers.instance.enemy;
                go.AddComponent<CapsuleCollider>();
                go.AddComponent<NPCAnimation>();
            });
            Assert.True(GameEvents.TriggerChangeGameState(GameStateManager.EGameState.eGameStart));
            var stun = guard.GetComponent<Animator>();
            Scenes.StepUntil(() => m_caught.Count > 0);
            FrameLoop.Step(); // the host's RPC raises the catch once more
            int caught = m_caught.Count;

            agent.actions.ActivateSkill();
            for (int i = 0; i < 3; i++) FrameLoop.Step();
            Assert.True(guard.Stun);
            Assert.True(stun.GetBool("Stun"));
            Assert.False(agent.actions.caught);
            float thrown = Time.time;
            Scenes.StepUntil(() => !guard.Stun);
            Assert.InRange(Time.time - thrown, bomb.smokeDuration - 0.1f, bomb.smokeDuration + 0.1f);
            Assert.Equal(caught, m_caught.Count);
            Assert.False(stun.GetBool("Stun"));

            Scenes.StepUntil(() => m_caught.Count > caught);
            Assert.All(m_caught, c => { Assert.Same(agent, c.player); Assert.Same(guard.GetComponent<ActorController>(), c.guard); });
        }
    }
}
