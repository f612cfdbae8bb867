using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using dradelin.Engine.Actors;
using dradelin.Engine.Actors.NPC;
using dradelin.Engine.Actors.PC;
using dradelin.Engine.Actors.Sense;
using dradelin.Game;
using dradelin.Game.AI.NPC;
using dradelin.Game.Actors.PC;
using dradelin.Game.Networking;

namespace Game.Tests
{
    // The guards' GOAP actions: a guard that acquired the stealth agent chases, catches and escorts him.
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

        // A host whose local player is the stealth agent, standing z units in front of the game's guard, after
        // game init.
        static (PCController agent, NPCGuardAI guard) AgentInFrontOfAGuard(float z)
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
            var agentCtrl = agent.AddComponent<PCController>();
            PlayerData.SetPlayerController(NetPlayer.PCRole.Stealth, agentCtrl);
            Assert.True(NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], agent, 0));

            var ai = Guard();
            foreach (var state in new[] { GameStateManager.EGameState.eMainMenu, GameStateManager.EGameState.eLobbyStart,
                                          GameStateManager.EGameState.eLobbyEnd, GameStateManager.EGameState.eGameLoad,
                                          GameStateManager.EGameState.eGameInitialize })
                Assert.True(GameEvents.TriggerChangeGameState(state));
            return (agentCtrl, ai);
        }

        // A guard at the origin looking along +z, set up as the game's guard: AI, brain, path, movement, and a
        // sight volume of radius 10.
        internal static NPCGuardAI Guard()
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
            var sight = go.AddComponent<NPCSight>();
            var eyes = new GameObject("Eyes");
            eyes.transform.parent = go.transform;
            var eyesCollider = eyes.AddComponent<SphereCollider>();
            eyesCollider.isTrigger = true;
            eyesCollider.radius = 10f;
            eyes.AddComponent<SenseVolume>().Sensor = sight;
            NetworkServer.Spawn(go);
            return ai;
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
    }
}
