using System;
using System.IO;
using dradelin.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The engine stand-in's frame loop as the game leans on it: trigger contacts, scene loads and
    // objects kept across them, destroyed objects that compare equal to null. Engine state is static.
    [Collection("Engine")]
    public class EngineLoopTests : IDisposable
    {
        public EngineLoopTests() { FrameLoop.Reset(); }

        public void Dispose() { FrameLoop.Reset(); }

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

        [Fact]
        public void Platform_and_its_helpers_outlive_a_scene_load_while_the_scene_goes()
        {
            Platform platform = null;
            FrameLoop.AddScene("boot", () =>
            {
                // Prefabs sit under an inactive holder, so they never run themselves.
                GameObject prefabs = new GameObject("Prefabs");
                prefabs.SetActive(false);
                GameObject helper = new GameObject("Helper");
                helper.transform.SetParent(prefabs.transform, false);
                new GameObject("Part").transform.SetParent(helper.transform, false);
                GameObject removed = new GameObject("Removed");
                UnityEngine.Object.DestroyImmediate(removed);

                platform = new GameObject("Platform").AddComponent<Platform>();
                platform.winGoToInstantiate = new[] { removed, helper };
                new GameObject("SceneOnly");
            });
            FrameLoop.AddScene("lobby", () => new GameObject("LobbyOnly"));

            SceneManager.LoadScene("boot");
            FrameLoop.Step();
            // The destroyed entry reads as null and is skipped; the helper is cloned with its child.
            Assert.Equal(1, platform.transform.childCount);
            Transform clone = platform.transform.GetChild(0);
            Assert.Equal("Helper(Clone)", clone.name);
            Assert.NotNull(clone.Find("Part"));
            Assert.True(clone.gameObject.activeInHierarchy);

            SceneManager.LoadScene(1);
            FrameLoop.Step();
            Assert.Null(GameObject.Find("SceneOnly"));
            Assert.NotNull(GameObject.Find("LobbyOnly"));
            Assert.Same(platform, Singleton<Platform>.instance);
            Assert.True(clone != null && clone.parent == platform.transform);
            Assert.Equal("lobby", SceneManager.GetActiveScene().name);
        }
    }
}
