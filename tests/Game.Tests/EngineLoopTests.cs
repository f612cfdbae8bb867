using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The engine stand-in's frame loop as the game leans on it: trigger contacts. Engine state is static.
    [Collection("Engine")]
    public class EngineLoopTests : EngineTests
    {
        [Fact]
        public void CameraPan_zooms_out_while_the_player_stands_in_its_trigger_and_back_after()
        {
            GameObject view = new GameObject("Camera");
            view.tag = "MainCamera";
            Camera cam = view.AddComponent<Camera>();
            cam.fieldOfView = 60f;

            GameObject zone = new GameObject("Zone");
            zone.transform.localScale = new Vector3(4f, 4f, 4f);
            zone.AddComponent<BoxCollider>().isTrigger = true;
            zone.AddComponent<CameraPan>();

            GameObject player = new GameObject("Player");
            player.tag = "Player";
            player.AddComponent<Rigidbody>();
            player.transform.position = new Vector3(10f, 0f, 0f);
            GameObject body = new GameObject("Body");
            body.transform.SetParent(player.transform, false);
            body.AddComponent<CapsuleCollider>();

            FrameLoop.Step();
            Assert.Equal(60f, cam.fieldOfView, 3);

            // Walks in: the bounds overlap, OnTriggerEnter finds the Player-tagged parent.
            player.transform.position = new Vector3(1f, 0f, 0f);
            for (int i = 0; i < 10; i++) FrameLoop.Step();
            float zoomed = cam.fieldOfView;
            Assert.InRange(zoomed, 75f, 95f);

            // Walks out: OnTriggerExit, the view closes back toward 60.
            player.transform.position = new Vector3(10f, 0f, 0f);
            for (int i = 0; i < 10; i++) FrameLoop.Step();
            Assert.InRange(cam.fieldOfView, 60f, zoomed - 5f);
        }
    }
}
