using System;
using System.Collections.Generic;
using System.IO;
using dradelin.Engine.Actors;
using dradelin.Engine.Audio;
using dradelin.Game.Inputs;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

namespace Game.Tests
{
    // Jobs of the game that run through the plug-in stand-ins (A* pathfinding, Wwise, XInput). Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class PluginsTests : EngineTests
    {
        readonly TextWriter console = Console.Out;
        readonly StringWriter log = new StringWriter();

        public PluginsTests() { Console.SetOut(log); }

        public override void Dispose()
        {
            Console.SetOut(console);
            GamePad.SetState(PlayerIndex.One, null);
            base.Dispose();
        }

        // A game audio cue: AudioTrigger.Play fires the Wwise event that lists that trigger on the same object,
        // and the event is posted on the object passed to Play.
        [Fact]
        public void AudioTrigger_Play_posts_the_event_listening_to_it()
        {
            GameObject speaker = new GameObject("Speaker");
            speaker.SetActive(false);
            TriggerOnSuccess trigger = speaker.AddComponent<TriggerOnSuccess>();
            AudioEvent onSuccess = speaker.AddComponent<AudioEvent>();
            onSuccess.eventID = 1234;
            onSuccess.useOtherObject = true;
            onSuccess.triggerList = new List<int> { (int)AkUtilities.ShortIDGenerator.Compute("TriggerOnSuccess") };
            AudioEvent onFail = speaker.AddComponent<AudioEvent>();
            onFail.eventID = 99;
            onFail.triggerList = new List<int> { (int)AkUtilities.ShortIDGenerator.Compute("TriggerOnFail") };
            speaker.SetActive(true);

            GameObject player = new GameObject("Player");
            trigger.Play(player);

            Assert.Contains("[Wwise] PostEvent 1234 on Player", log.ToString());
            Assert.DoesNotContain("[Wwise] PostEvent 99 ", log.ToString());
        }

        // Stands in for the actor's movement component: walks toward the point ActorPath asks for.
        class MoveReceiver : MonoBehaviour
        {
            void DoActionMove(MoveActionParams p)
            {
                Vector3 way = p.goToPos - transform.position;
                float step = p.Speed * Time.deltaTime;
                transform.position = way.magnitude <= step ? p.goToPos : transform.position + way.normalized * step;
            }
        }

        // A player's pathfinding: ActorPath asks its Seeker for a path to the target, steers along it
        // through DoActionMove and reports the arrival when it gets there.
        [Fact]
        public void ActorPath_walks_its_actor_to_the_target_and_reports_arrival()
        {
            GameObject actor = new GameObject("Actor");
            actor.AddComponent<Seeker>();
            ActorPath path = actor.AddComponent<ActorPath>();
            actor.AddComponent<MoveReceiver>();
            Vector3 goal = new Vector3(4f, 0f, 3f);
            float? arrivedAt = null;
            path.AddTargetReachedCallback((ActorPath.TargetReachedDelegate)(() => arrivedAt = arrivedAt ?? Vector3.Distance(actor.transform.position, goal)));
            path.SetTarget(new GameObject("Target").transform, goal);

            for (int i = 0; i < 300; i++)
                FrameLoop.Step();

            Assert.NotNull(arrivedAt);
            Assert.True(arrivedAt <= path.endReachedDistance);
        }

        static GamePadState Pad(ButtonState a, float leftX)
        {
            ButtonState up = ButtonState.Released;
            return new GamePadState(true,
                new GamePadButtons(up, up, up, up, up, up, up, a, up, up, up),
                new GamePadDPad(up, up, up, up),
                new GamePadThumbSticks(new GamePadThumbSticks.StickValue(leftX, 0f), new GamePadThumbSticks.StickValue()),
                new GamePadTriggers());
        }

        // Pad input: XInputInterface polls the pads each frame and answers the names mapped in controllers;
        // an empty pad slot reads as disconnected with nothing pressed.
        [Fact]
        public void XInputInterface_reads_the_mapped_buttons_and_sticks_of_a_pad()
        {
            XInputInterface input = new GameObject("Input").AddComponent<XInputInterface>();
            input.controllers = new[] { new XInputInterface.xController {
                playerID = PlayerIndex.One,
                buttons = new[] { new XInputInterface.xButton { button = XInputInterface.ControllerButton.A, name = "Use_P1" } },
                axis = new[] { new XInputInterface.xAxis { axis = XInputInterface.ControllerAxis.LeftStickH, name = "Move_Horizontal_P1" } } } };

            FrameLoop.Step();
            Assert.Equal(0, input.GetGamePadCount());
            Assert.False(input.GetButton("Use_P1"));

            GamePad.SetState(PlayerIndex.One, Pad(ButtonState.Released, 0f));
            FrameLoop.Step();
            GamePad.SetState(PlayerIndex.One, Pad(ButtonState.Pressed, -0.75f));
            FrameLoop.Step();

            Assert.Equal(1, input.GetGamePadCount());
            Assert.True(input.GetButtonDown("Use_P1"));
            Assert.Equal(-0.75f, input.GetAxis("Move_Horizontal_P1"));
            Assert.Equal(-1f, input.GetAxisRaw("Move_Horizontal_P1"));
        }
    }
}
