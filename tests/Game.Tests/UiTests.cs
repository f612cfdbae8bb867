/*
 * Builds a three-button pause menu with its middle button disabled, steps the list navigation both
 * ways, and checks which button is selected and which clicks fire, in order.
 */
using System.Collections.Generic;
using dradelin.Game.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Menus: list navigation over the engine's buttons and event system. Engine state is static, so these run one at a time.
    [Collection("Engine")]
    public class UiTests : EngineTests
    {
        [Fact]
        public void List_navigation_skips_a_disabled_button_and_clicks_the_selected_one()
        {
            // The selection assertions read EventSystem.current, so an event system must exist
            // before any selecting.
            new GameObject("EventSystem").AddComponent<EventSystem>();
            GameObject menu = new GameObject("PauseMenu");
            MenuButtonListNavigation nav = menu.AddComponent<MenuButtonListNavigation>();
            List<string> clicks = new List<string>();
            foreach (string name in new[] { "Resume", "Retry", "Quit" })
            {
                Button button = new GameObject(name).AddComponent<Button>();
                button.transform.SetParent(menu.transform, false);
                // Each iteration captures its own name, so a click records that button's label.
                button.onClick.AddListener(() => clicks.Add(name));
                nav.buttonList.Add(button);
            }
            // With Retry off, stepping either way must pass over it.
            nav.buttonList[1].interactable = false;

            nav.SelectNext();
            Assert.Same(nav.buttonList[2].gameObject, EventSystem.current.currentSelectedGameObject);
            // Clicking the selected Quit button puts "Quit" first in clicks.
            nav.Select();
            nav.SelectPrevious();
            Assert.Same(nav.buttonList[0].gameObject, EventSystem.current.currentSelectedGameObject);
            // A submit event on the selected Resume button is the second click.
            ExecuteEvents.Execute(EventSystem.current.currentSelectedGameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);

            Assert.Equal(new[] { "Quit", "Resume" }, clicks);
        }
    }
}
