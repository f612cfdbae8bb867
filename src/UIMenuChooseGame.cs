/*
 * Runs the menu where the player picks how to play. The back button plays the quit animation when
 * Steam is initialized; otherwise it returns to the login screen and leaves online mode. While the
 * network manager reports offline, Update disables the online button and moves the list's default
 * selection to index 1. Disabling the menu closes the friend list.
 */
using UnityEngine;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Game.Networking;
using dradelin.Game.Audio;
using dradelin.Game.GUI;

public class UIMenuChooseGame : MonoBehaviour {


    public MainMenu mainMenu;

    public Button playOnlineButton;

    public Animator friendListAnim = null;
    public Animator quitGame = null;

    // Use this for initialization
    void Start() {

    }

    void OnDisable() {
        if(friendListAnim) { friendListAnim.SetBool("Open", false); }
    }

    public void OnBackButton() {
        if(SteamManager.Initialized) {
            if(quitGame) { quitGame.SetTrigger("OpenQuit"); }
        } else {
            if(mainMenu) {
                mainMenu.EnableScreen(mainMenu.menuLogin);
            }

            Singleton<GUIManager>.instance.TriggerExitOnline(false);
        }
    }

    void Update() {
        // Testing interactable makes this block run once, because later frames see the button
        // already disabled.
        if(NetManager.instance.offline && playOnlineButton && playOnlineButton.interactable) {
            playOnlineButton.interactable = false;
            MenuButtonListNavigation menuBtnList = GetComponent<MenuButtonListNavigation>();
            menuBtnList.defaultSelectedID = 1;
            menuBtnList.SetIndex(menuBtnList.defaultSelectedID);
        }
    }
}
