using System;
using System.IO;
using System.Threading;
using dradelin.Engine.Networking;
using dradelin.Game;
using dradelin.Engine.Networking.Match;
using dradelin.Game.Networking;
using UnityEngine;
using Xunit;
using static Game.Tests.Scenes;

// Drives the game's match client (NetMatch) against the match-server stand-in (stubs/MatchServer), which
// .ci/run starts at the host and port of Assets/StreamingAssets/Config.json. Engine state is static, so
// these run one at a time with the other engine tests.
[Collection("Engine")]
public class MatchServerTests : IDisposable
{
	private readonly GameObject go;
	private readonly NetMatch match;

	public MatchServerTests()
	{
		FrameLoop.Reset();
		NetManager.Config config = new NetManager.Config();
		JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Config.json")), config);

		// as NetManager.SetMatchHost does: added disabled, pointed at the server, then enabled (which connects)
		go = new GameObject("NetManager");
		NetMatch.kDisabledInAwake = true;
		match = go.AddComponent<NetMatch>();
		NetMatch.kDisabledInAwake = false;
		match.baseUri = new Uri("ws://" + config.matchHost + ":" + config.matchPort);
		match.enabled = true;
	}

	public void Dispose()
	{
		match.enabled = false;
		FrameLoop.Reset();
	}

	private LoginNetResponse SignIn(string id, string password)
	{
		SaltNetResponse salt = null;
		match.GetSaltKey(new SaltRequest { id = id }, r => salt = r);
		Assert.True(Wait(() => salt).success);
		LoginNetResponse login = null;
		match.Login(new LoginRequest { password = password }, r => login = r);
		return Wait(() => login);
	}

	[Fact]
	public void LoginThenCreatedCharacterIsListed()
	{
		string id = "player-" + Guid.NewGuid().ToString("N");
		Assert.True(SignIn(id, "secret").success);
		Assert.True(match.logged);

		AddCharResponse nameless = null;
		match.AddChar(new AddCharRequest { slotId = 1, name = "" }, r => nameless = r);
		Assert.Equal((int)Errors.ErrorCode.CharacterNameError, Wait(() => nameless).errorCode);

		AddCharResponse added = null;
		match.AddChar(new AddCharRequest { slotId = 1, name = "Vex", gender = 1, race = 2 }, r => added = r);
		Assert.True(Wait(() => added).success);

		CharListResponse list = null;
		match.GetCharList(r => list = r);
		Assert.True(Wait(() => list).success);
		PlayerAccount.Character character = Assert.Single(list.characters);
		Assert.Equal("Vex", character.name);
		Assert.Equal(1, character.slotId);
		Assert.Equal((short)2, character.race);
		Assert.Equal(added.seed, character.seed);
	}

	// The server browser's two calls: a match created with its game address is advertised, and the
	// list (sent with the browser's empty request) returns it under the id the creator got.
	[Fact]
	public void CreatedMatchIsListedForTheBrowser()
	{
		Assert.True(SignIn("player-" + Guid.NewGuid().ToString("N"), "secret").success);

		string name = "Vex|" + Guid.NewGuid().ToString("N");
		CreateNetMatchResponse created = null;
		match.CreateMatch(new CreateNetMatchRequest { name = name, size = 2, advertise = true, password = string.Empty,
			publicAddress = "127.0.0.1:27015", privateAddress = "127.0.0.1:27015", eloScore = 10 }, r => created = r);
		Assert.True(Wait(() => created).success);
		Assert.Equal(27015, created.port);

		ListNetMatchResponse list = null;
		match.ListMatches(new ListNetMatchRequest(), r => list = r);
		Assert.True(Wait(() => list).success);
		NetMatchDesc listed = Assert.Single(list.matches, m => m.name == name);
		Assert.Equal(created.networkId, listed.networkId);
		Assert.Equal(1, listed.currentSize);
	}
}
