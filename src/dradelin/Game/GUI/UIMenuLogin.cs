using UnityEngine;
using UnityEngine.UI;
using dradelin.Core;
using dradelin.Engine.Networking;
using dradelin.Engine.Networking.Match;
using dradelin.Game.ExternalFiles;
using dradelin.Game.Networking;

namespace dradelin.Game.GUI
{
	/// <summary>
	/// The login screen (MainMenu.menuLogin): signs in to the match server with an id and a password,
	/// or goes on offline. Both lead to the game choice screen.
	/// </summary>
	[AddComponentMenu("xlDev/UI/Menu/UIMenuLogin")]
	public class UIMenuLogin : MonoBehaviour
	{
		public MainMenu mainMenu = null;

		public InputField email = null;
		public InputField password = null;

		void Awake()
		{
			NetMatch.onLogin += PlayerAccount.OnLogin;
		}

		void OnDestroy()
		{
			NetMatch.onLogin -= PlayerAccount.OnLogin;
		}

		//Called by the login button
		public void OnLoginButton()
		{
			NetManager.instance.offline = false;
			Singleton<GUIManager>.instance.TriggerEnterOnline();
			NetManager.instance.StartMatchMaker();

			SaltRequest saltRequest = new SaltRequest();
			saltRequest.id = email.text;
			NetManager.instance.netMatchMaker.GetSaltKey(saltRequest, OnSalt);
		}

		//Called by the offline button
		public void OnOfflineButton()
		{
			NetManager.instance.offline = true;
			// the characters kept on this machine, or none yet
			if(Singleton<PlayerAccount>.instance.characterSave.LoadCharacters() == null)
				PlayerAccount.SetCharData(new PlayerAccount.CharacterData());
			mainMenu.EnableScreen(mainMenu.menuSelection);
		}

		void OnSalt(SaltNetResponse saltResponse)
		{
			if(!saltResponse.success)
			{
				OnLoginFailed(saltResponse);
				return;
			}

			LoginRequest loginRequest = new LoginRequest();
			loginRequest.password = password.text;
			NetManager.instance.netMatchMaker.Login(loginRequest, OnLogin);
		}

		/// <summary>
		/// Runs before NetMatch.onLogin, so the account name is set when PlayerAccount.OnLogin loads
		/// the account's local characters.
		/// </summary>
		void OnLogin(LoginNetResponse loginResponse)
		{
			if(!loginResponse.success)
			{
				OnLoginFailed(loginResponse);
				return;
			}

			Singleton<PlayerAccount>.instance.accountName = loginResponse.id;
			Singleton<PlayerData>.instance.email = loginResponse.id;
			Singleton<PlayerData>.instance.playerName = loginResponse.name;
			mainMenu.EnableScreen(mainMenu.menuSelection);
		}

		void OnLoginFailed(NetResponse response)
		{
			Singleton<GUIManager>.instance.TriggerErrorMessage(ExternalFilesManager.FindTextFromTag("MAIN_MENU_LOGIN_TITLE_ERROR"), response.extendedInfo, "OK");
		}
	}
}
