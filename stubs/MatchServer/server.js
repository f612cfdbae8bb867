// Stand-in for the game's match server (socket.io over WebSocket, reached by NetMatch and Devpage):
// accounts and characters, friends, party, matchmaking, advertised matches, match results and
// leaderboards, all kept in memory. It listens on 127.0.0.1 only: node server.js <port>.
// Steam sign-in is refused; no account system, payment or Steam check is rebuilt.
'use strict';

const http = require('http');
const crypto = require('crypto');
const { Server } = require('socket.io');

const port = Number(process.argv[2]);
if (!Number.isInteger(port) || port <= 0 || port > 65535) {
	console.error('usage: node server.js <port>');
	process.exit(2);
}

const httpServer = http.createServer();
// With the path '/' engine.io takes every request path, so the game's
// ws://host:port/<path>/?EIO=4&transport=websocket&version=... is answered as the game builds it.
const io = new Server(httpServer, { path: '/', serveClient: false });

const PAGE = 20;                // leaderboard rows per page; one more row tells that a next page exists
const accounts = new Map();     // email -> account
const matches = new Map();      // networkId -> match
const results = [];             // stored match results
const telemetry = [];           // machine, graphics and NAT logs
const partyInvites = new Map(); // inviter email -> invitee email
const parties = new Map();      // email -> partner email
const partyReady = new Map();   // email -> { socket, msg }
let searching = [];             // sockets waiting in LaunchSearch
let nextNetworkId = 1;

function ok(extra) { return Object.assign({ success: true, extendedInfo: '', errorCode: 0 }, extra); }
function fail(socket, ev, info, code) { socket.emit(ev, { success: false, extendedInfo: info, errorCode: code || 0 }); }
function account(socket) { return socket.data.account ? accounts.get(socket.data.account) : null; }
function isOnline(email) { const a = accounts.get(email); return !!a && a.sockets.size > 0; }
function notify(email, name, value) {
	const a = accounts.get(email);
	if (a) for (const s of a.sockets) s.emit('Notification', { name: name, value: value });
}
function randomInt() { return crypto.randomInt(1, 0x7fffffff); }
function seeds() { return [randomInt(), randomInt(), randomInt(), randomInt(), randomInt()]; }
function splitAddress(text) {
	const s = String(text || '');
	const i = s.lastIndexOf(':');
	return i < 0 ? { ip: s, port: 0 } : { ip: s.slice(0, i), port: Number(s.slice(i + 1)) || 0 };
}
function level(a) { let l = 0; for (const c of a.characters.values()) l = Math.max(l, c.level); return l; }
function friend(email) {
	const a = accounts.get(email);
	return { name: a.name, level: level(a), email: a.email, online: isOnline(email) };
}

function info() {
	let playing = 0;
	for (const m of matches.values()) if (m.started) playing += m.members.length;
	let connected = 0;
	for (const a of accounts.values()) connected += a.sockets.size;
	let pairing = 0;
	for (const [, s] of io.of('/').sockets) if (s.data.pair) pairing++;
	io.emit('Info', { connectedPlayers: connected, matchingPlayers: searching.length + pairing, playingPlayers: playing });
}

// ---- matches -------------------------------------------------------------------------------

function newMatch(host, fields) {
	const m = Object.assign({
		networkId: nextNetworkId++, name: '', maxSize: 2, isPrivate: false, password: '', advertise: false,
		eloScore: 0, publicAddress: '', privateAddress: '', members: [host], host: host,
		accessToken: crypto.randomBytes(16).toString('hex'), seeds: seeds(), started: false,
	}, fields);
	matches.set(m.networkId, m);
	return m;
}

function matchReply(m, address, port, nodeId, holePunch) {
	return ok({ address: address, port: port, networkId: m.networkId, accessTokenString: m.accessToken,
		nodeId: nodeId, usingRelay: false, holePunch: holePunch, seeds: m.seeds });
}

// Takes the socket out of the match it is in: a host ends the match, a guest leaves it.
function leaveMatch(socket) {
	const m = matches.get(socket.data.matchId);
	socket.data.matchId = null;
	if (!m) return;
	if (m.host === socket) {
		matches.delete(m.networkId);
		for (const s of m.members) if (s.data.matchId === m.networkId) s.data.matchId = null;
	} else {
		const i = m.members.indexOf(socket);
		if (i >= 0) m.members.splice(i, 1);
	}
}

// ---- matchmaking ---------------------------------------------------------------------------

function nbPlayers() {
	for (const s of searching) s.emit('MatchMaking.NbPlayers', ok({ nbPlayers: searching.length }));
}

function endpoint(msg, holeServer) {
	return ok({ publicAddress: msg.publicAddress || '', publicPort: msg.publicPort || 0,
		privateAddress: msg.privateAddress || '', privatePort: msg.privatePort || 0,
		// the game parses guid as a number; a player without a facilitator link sends ''
		guid: msg.guid || '0', holeServer: holeServer });
}

// Tells two players about each other; each then tries to reach the other and reports "Connectivity".
function pair(a, aMsg, b, bMsg) {
	searching = searching.filter((s) => s !== a && s !== b);
	a.data.pair = { other: b, msg: aMsg, result: null };
	b.data.pair = { other: a, msg: bMsg, result: null };
	a.emit('FoundGame', endpoint(bMsg, true));
	b.emit('FoundGame', endpoint(aMsg, false));
	nbPlayers();
	info();
}

function unpair(socket, tellOther) {
	const p = socket.data.pair;
	socket.data.pair = null;
	if (!p) return;
	if (p.other.data.pair && p.other.data.pair.other === socket) {
		p.other.data.pair = null;
		if (tellOther) fail(p.other, 'ConnectivityFailed', 'the other player left');
	}
}

function startPairedMatch(host, joiner, address, port, holePunch) {
	const hostMsg = host.data.pair.msg;
	unpair(host, false);
	leaveMatch(host);
	leaveMatch(joiner);
	const m = newMatch(host, { name: (account(host).name) + '/' + (account(joiner).name) });
	m.members.push(joiner);
	host.data.matchId = joiner.data.matchId = m.networkId;
	host.emit('created', matchReply(m, hostMsg.privateAddress || '', hostMsg.privatePort || 0, 1, holePunch));
	joiner.emit('joined', matchReply(m, address, port, 2, holePunch));
	info();
}

// ---- leaderboards --------------------------------------------------------------------------

function page(lines, n) { const p = Math.max(0, Number(n) || 0); return lines.slice(p * PAGE, p * PAGE + PAGE + 1); }
function ranked(lines) { lines.forEach((l, i) => { l.rank = i + 1; }); return lines; }
function mine(socket) { const email = socket.data.account; return (r) => !!email && r.accounts.includes(email); }

function worldBoard(socket, d) {
	const teams = new Map();
	for (const r of results) {
		const t = teams.get(r.team) || { team: r.team, total: 0, gamePlayed: 0, totalTimePlayed: 0, accounts: [] };
		t.total += r.score; t.gamePlayed++; t.totalTimePlayed += r.time;
		for (const e of r.accounts) if (!t.accounts.includes(e)) t.accounts.push(e);
		teams.set(r.team, t);
	}
	const all = ranked([...teams.values()].map((t) => ({ rank: 0, team: t.team, averageScore: Math.round(t.total / t.gamePlayed),
		gamePlayed: t.gamePlayed, totalTimePlayed: t.totalTimePlayed, accounts: t.accounts }))
		.sort((x, y) => y.averageScore - x.averageScore));
	const own = all.find(mine(socket));
	const n = d.nearMe && own ? Math.floor((own.rank - 1) / PAGE) : d.page;
	const strip = (l) => ({ rank: l.rank, team: l.team, averageScore: l.averageScore, gamePlayed: l.gamePlayed, totalTimePlayed: l.totalTimePlayed });
	return { lines: page(all, n).map(strip), personal: own ? strip(own) : { rank: 0, team: '', averageScore: 0, gamePlayed: 0, totalTimePlayed: 0 } };
}

function mapBoard(socket, d) {
	const all = ranked(results.filter((r) => r.seed === Number(d.seed)).sort((x, y) => y.score - x.score)
		.map((r) => ({ r: r, rank: 0 })));
	const line = (e) => ({ rank: e.rank, score: e.r.score, objective: e.r.objective, time: e.r.time, difficulty: e.r.difficulty,
		team: e.r.team, secret: e.r.secretFound + '/' + e.r.nbSecret, missionType: e.r.missionType, corpo: e.r.corpo });
	const own = all.find((e) => mine(socket)(e.r));
	return { lines: page(all, d.page).map(line), personal: own ? line(own) : line({ rank: 0, r: { score: 0, objective: 0, time: 0,
		difficulty: 0, team: '', secretFound: 0, nbSecret: 0, missionType: '', corpo: '' } }) };
}

function personalBoard(socket, d) {
	const all = ranked(results.filter(mine(socket)).sort((x, y) => y.score - x.score).map((r) => ({ r: r, rank: 0 })));
	const line = (e) => ({ rank: e.rank, team: e.r.team, score: e.r.score, seed: e.r.seed, objective: e.r.objective,
		missionType: e.r.missionType, corpo: e.r.corpo, difficulty: e.r.difficulty, secret: e.r.secretFound, time: e.r.time });
	return { lines: page(all, d.page).map(line), personal: all.length ? line(all[0]) : { rank: 0, team: '', score: 0, seed: 0,
		objective: 0, missionType: '', corpo: '', difficulty: 0, secret: 0, time: 0 } };
}

// ---- connection ----------------------------------------------------------------------------

io.on('connection', (socket) => {
	socket.data.account = null;
	socket.data.matchId = null;
	socket.data.pair = null;

	// Runs the handler with the payload (or {}), and refuses it when the socket has not logged in.
	function on(ev, needsLogin, handler) {
		socket.on(ev, (data, ack) => {
			const d = data && typeof data === 'object' ? data : {};
			const a = account(socket);
			if (needsLogin && !a) {
				if (typeof ack === 'function') ack({ success: false, extendedInfo: 'not logged in' });
				else fail(socket, ev, 'not logged in');
				return;
			}
			handler(d, a, ack);
		});
	}

	// -- sign-in --
	on('salt', false, (d) => {
		const id = String(d.id || '');
		if (!id) return fail(socket, 'salt', 'no account id');
		const a = accounts.get(id);
		socket.data.saltFor = { id: id, salt: a ? a.salt : crypto.randomBytes(16).toString('hex') };
		socket.emit('salt', ok({ first: !a, salt: socket.data.saltFor.salt }));
	});

	// The first login of an id makes its account with that password; later logins must repeat it.
	on('login', false, (d) => {
		const s = socket.data.saltFor;
		if (!s) return fail(socket, 'login', 'ask for the salt first');
		const password = String(d.password || '');
		if (!password) return fail(socket, 'login', 'no password');
		let a = accounts.get(s.id);
		if (a && a.password !== password) return fail(socket, 'login', 'wrong password');
		if (!a) {
			a = { email: s.id, name: s.id, password: password, salt: s.salt, unlockedItems: [], characters: new Map(),
				friends: new Set(), invitations: new Set(), sockets: new Set() };
			accounts.set(a.email, a);
		}
		const wasOnline = a.sockets.size > 0;
		socket.data.account = a.email;
		a.sockets.add(socket);
		socket.emit('login', ok({ id: a.email, name: a.name, unlockedItems: a.unlockedItems }));
		if (!wasOnline) for (const f of a.friends) notify(f, 'Account.FriendOnline', a.email);
		info();
	});

	on('Steam.Authenticate', false, () => fail(socket, 'login', 'Steam sign-in is not available on this server'));

	// -- characters --
	on('charlist', true, (d, a) => {
		socket.emit('charlist', ok({ characters: [...a.characters.values()].sort((x, y) => x.slotId - y.slotId) }));
	});

	on('charadd', true, (d, a) => {
		const slotId = Number(d.slotId);
		const name = String(d.name || '').trim();
		if (!Number.isInteger(slotId) || slotId < 0) return fail(socket, 'charadd', 'bad slot');
		if (a.characters.has(slotId)) return fail(socket, 'charadd', 'slot already used');
		if (!name) return fail(socket, 'charadd', 'no name', 7);
		const c = { name: name, slotId: slotId, level: 0, xp: 0, seed: randomInt() };
		for (const k of ['gender', 'race', 'furStyle', 'furColor', 'clothStyle', 'clothColor', 'accessory1', 'accessory2', 'accessory3'])
			c[k] = Number(d[k]) || 0;
		Object.assign(c, { unlockedItems: [], missionsWonAsStealth: 0, missionsWonAsHacker: 0, missionsLostAsStealth: 0,
			missionsLostAsHacker: 0, consecutiveNormalMissionsWon: 0, storyMissionsWon: 0, isStealthTuto: false, isHackerTuto: false });
		a.characters.set(slotId, c);
		socket.emit('charadd', ok({ seed: c.seed }));
	});

	on('chardel', true, (d, a) => {
		if (!a.characters.delete(Number(d.id))) return fail(socket, 'chardel', 'no character in this slot');
		socket.emit('chardel', ok());
	});

	on('Account.UnlockItem', true, (d, a) => {
		const item = Number(d.item);
		if (!a.unlockedItems.includes(item)) a.unlockedItems.push(item);
		socket.emit('Account.UnlockItem.Response', ok());
	});

	on('Character.UnlockItem', true, (d, a) => {
		const c = a.characters.get(Number(d.characterId));
		if (!c) return fail(socket, 'Character.UnlockItem.Response', 'no character in this slot');
		const item = Number(d.item);
		if (!c.unlockedItems.includes(item)) c.unlockedItems.push(item);
		socket.emit('Character.UnlockItem.Response', ok());
	});

	// -- friends (error codes as in the game's Errors.ErrorCode) --
	on('Account.Friends', true, (d, a) => {
		const pending = [...accounts.values()].filter((o) => o.invitations.has(a.email)).map((o) => friend(o.email));
		socket.emit('Account.Friends', ok({ friends: [...a.friends].map(friend), invitations: [...a.invitations].map(friend),
			pendingInvitations: pending }));
	});

	on('Account.Invitation', true, (d, a) => {
		const value = String(d.value || '');
		const t = accounts.get(value) || [...accounts.values()].find((o) => o.name === value);
		if (!t) return fail(socket, 'Account.Invitation', 'no such player', 5);
		if (t === a) return fail(socket, 'Account.Invitation', 'cannot invite yourself', 2);
		if (a.friends.has(t.email)) return fail(socket, 'Account.Invitation', 'already friends', 4);
		if (t.invitations.has(a.email)) return fail(socket, 'Account.Invitation', 'already invited', 3);
		t.invitations.add(a.email);
		socket.emit('Account.Invitation', ok());
		notify(t.email, 'Account.Invitation', a.email);
	});

	on('Account.Accept', true, (d, a) => {
		const email = String(d.email || '');
		if (!a.invitations.delete(email)) return fail(socket, 'Account.Accept', 'no invitation from this player', 5);
		a.friends.add(email);
		accounts.get(email).friends.add(a.email);
		socket.emit('Account.Accept', ok());
		notify(email, 'Account.Accept', a.email);
	});

	on('Account.Decline', true, (d, a) => {
		const email = String(d.email || '');
		if (!a.invitations.delete(email)) return fail(socket, 'Account.Decline', 'no invitation from this player', 5);
		socket.emit('Account.Decline', ok());
		notify(email, 'Account.Decline', a.email);
	});

	// -- party --
	on('Party.Invite', true, (d, a) => {
		const email = String(d.email || '');
		if (!a.friends.has(email)) return fail(socket, 'Party.Invite', 'not a friend', 5);
		if (!isOnline(email)) return fail(socket, 'Party.Invite', 'player is offline');
		if (parties.has(email)) return fail(socket, 'Party.Invite', 'player is already in a party');
		partyInvites.set(a.email, email);
		socket.emit('Party.Invite', ok());
		notify(email, 'Party.Invite', a.email);
	});

	on('Party.Accept', true, (d, a) => {
		const inviter = String(d.email || '');
		if (partyInvites.get(inviter) !== a.email) return fail(socket, 'Party.Accept', 'no party invitation from this player');
		partyInvites.delete(inviter);
		parties.set(inviter, a.email);
		parties.set(a.email, inviter);
		socket.emit('Party.Accept', ok());
		notify(inviter, 'Party.Accept', a.email);
		notify(a.email, 'Party.Accept', inviter);
	});

	// Withdraws an invitation sent to email, or turns down one received from email.
	on('Party.Cancel', true, (d, a) => {
		const email = String(d.email || '');
		if (partyInvites.get(a.email) === email) partyInvites.delete(a.email);
		else if (partyInvites.get(email) === a.email) partyInvites.delete(email);
		else return fail(socket, 'Party.Cancel', 'no party invitation with this player');
		socket.emit('Party.Cancel', ok());
		notify(email, 'Party.Cancel', a.email);
	});

	on('Party.Quit', true, (d, a) => quitParty(a.email));

	// When both members are ready the party starts and the two are paired as in a search.
	on('Party.Ready', true, (d, a) => {
		const partner = parties.get(a.email);
		if (!partner) return fail(socket, 'ConnectivityFailed', 'not in a party');
		partyReady.set(a.email, { socket: socket, msg: d });
		notify(partner, 'Party.Ready', a.email);
		const other = partyReady.get(partner);
		if (!other) return;
		partyReady.delete(a.email);
		partyReady.delete(partner);
		parties.delete(a.email);
		parties.delete(partner);
		notify(a.email, 'Party.Start', partner);
		notify(partner, 'Party.Start', a.email);
		pair(other.socket, other.msg, socket, d);
	});

	// -- matchmaking --
	on('LaunchSearch', true, (d) => {
		unpair(socket, true);
		socket.data.search = d;
		if (!searching.includes(socket)) searching.push(socket);
		socket.emit('LaunchSearch', ok({ nbPlayers: searching.length }));
		nbPlayers();
		while (searching.length >= 2) pair(searching[0], searching[0].data.search, searching[1], searching[1].data.search);
		info();
	});

	on('CancelSearch', true, () => {
		searching = searching.filter((s) => s !== socket);
		unpair(socket, true);
		nbPlayers();
		info();
	});

	// A player that reached the other as a client joins, the other hosts; a punched link names
	// its own side. When neither reached the other, both are told the search failed.
	on('Connectivity', true, (d) => {
		const p = socket.data.pair;
		if (!p) return;
		const other = p.other;
		const kind = String(d.connectivity || '');
		const port = Number(d.port) || 0;
		const otherMsg = other.data.pair.msg;
		if (kind === 'DirectPrivateClient') startPairedMatch(other, socket, otherMsg.privateAddress, port, false);
		else if (kind === 'DirectPublicClient') startPairedMatch(other, socket, otherMsg.publicAddress, port, false);
		else if (kind === 'HolePunchTroughClient') startPairedMatch(other, socket, otherMsg.publicAddress, port, true);
		else if (kind === 'HolePunchTroughServer') startPairedMatch(socket, other, p.msg.publicAddress, port, true);
		else {
			p.result = kind;
			if (other.data.pair.result === 'NotAccessible' && kind === 'NotAccessible') {
				unpair(socket, false);
				fail(socket, 'ConnectivityFailed', 'the players could not reach each other');
				fail(other, 'ConnectivityFailed', 'the players could not reach each other');
				info();
			}
		}
	});

	// -- advertised matches --
	on('create', true, (d) => {
		const priv = splitAddress(d.privateAddress);
		if (!priv.port) return fail(socket, 'created', 'no game port');
		leaveMatch(socket);
		const m = newMatch(socket, { name: String(d.name || ''), maxSize: Number(d.size) || 2, password: String(d.password || ''),
			isPrivate: !!d.password, advertise: !!d.advertise, eloScore: Number(d.eloScore) || 0,
			publicAddress: String(d.publicAddress || ''), privateAddress: String(d.privateAddress || '') });
		socket.data.matchId = m.networkId;
		socket.emit('created', matchReply(m, priv.ip, priv.port, 1, false));
		info();
	});

	// A player on the host's own machine or network is sent the private address, others the public one.
	on('join', true, (d) => {
		const m = matches.get(Number(d.networkId));
		if (!m) return fail(socket, 'joined', 'no such match');
		if (m.members.length >= m.maxSize) return fail(socket, 'joined', 'match is full');
		if (m.password !== String(d.password || '')) return fail(socket, 'joined', 'wrong password');
		const near = m.host === socket || m.host.handshake.address === socket.handshake.address;
		const addr = splitAddress(near ? m.privateAddress : m.publicAddress);
		if (m.host !== socket) leaveMatch(socket);
		m.members.push(socket);
		socket.data.matchId = m.networkId;
		socket.emit('joined', matchReply(m, addr.ip, addr.port, m.members.length, false));
		info();
	});

	on('destroy', true, (d) => {
		const m = matches.get(Number(d.networkId));
		if (!m || !m.members.includes(socket)) return fail(socket, 'destroyed', 'not in this match');
		socket.data.matchId = m.networkId;
		leaveMatch(socket);
		socket.emit('destroyed', ok());
		info();
	});

	on('list', true, (d) => {
		const size = Number(d.pageSize) > 0 ? Number(d.pageSize) : PAGE;
		const filter = String(d.nameFilter || '');
		const open = [...matches.values()].filter((m) => m.advertise && m.members.length < m.maxSize && m.name.includes(filter));
		const from = Math.max(0, Number(d.pageNum) || 0) * size;
		socket.emit('list', ok({ matches: open.slice(from, from + size).map((m) => ({
			networkId: m.networkId, name: m.name, averageEloScore: m.eloScore, maxSize: m.maxSize, currentSize: m.members.length,
			isPrivate: m.isPrivate, hostNodeId: 1,
			directConnectInfos: [{ nodeId: 1, publicAddress: m.publicAddress, privateAddress: m.privateAddress }] })) }));
	});

	// -- match results --
	on('startmatch', true, (d) => {
		const m = matches.get(socket.data.matchId);
		const members = m ? m.members : [socket];
		socket.data.game = { seed: Number(d.seed) || 0, difficulty: Number(d.difficulty) || 0, corpo: String(d.corpo || ''),
			missionType: String(d.missionType || ''), type: String(d.type || ''),
			host: { account: socket.data.account, slotId: Number(d.hostCharId), name: String(d.hostCharName || ''), role: Number(d.hostCharRole) },
			guest: { account: (members.find((s) => s !== socket) || socket).data.account, slotId: Number(d.guestCharId),
				name: String(d.guestCharName || ''), role: Number(d.guestCharRole) } };
		if (m) m.started = true;
		info();
	});

	// Stores the result of the started match, moves the characters' XP and counts, and answers the
	// board of that map.
	on('stopmatch', true, (d) => {
		const g = socket.data.game;
		if (!g) return socket.emit('stopmatch', { lines: [] });
		socket.data.game = null;
		const m = matches.get(socket.data.matchId);
		if (m) m.started = false;
		const dataObjective = Number(d.dataObjective) || 0;
		results.push({ seed: g.seed, team: g.host.name + '/' + g.guest.name, names: [g.host.name, g.guest.name],
			accounts: [...new Set([g.host.account, g.guest.account])], score: Number(d.score) || 0,
			objective: dataObjective > 0 ? Math.min(1, (Number(d.dataScore) || 0) / dataObjective) : 0, time: Number(d.time) || 0,
			difficulty: g.difficulty, secretFound: Number(d.secretFound) || 0, nbSecret: Number(d.nbSecret) || 0,
			missionType: g.missionType, corpo: g.corpo, win: !!d.win });
		const totalXP = Array.isArray(d.charTotalXP) ? d.charTotalXP : [];  // stealth first, then hacker
		for (const who of [g.host, g.guest]) {
			const a = accounts.get(who.account);
			const c = a && a.characters.get(who.slotId);
			if (!c || (who.role !== 0 && who.role !== 1)) continue;
			const role = who.role === 0 ? 'Stealth' : 'Hacker';
			if (Number.isInteger(totalXP[who.role])) c.xp = totalXP[who.role];
			c[(d.win ? 'missionsWonAs' : 'missionsLostAs') + role]++;
		}
		const board = results.filter((r) => r.seed === g.seed).sort((x, y) => y.score - x.score).slice(0, PAGE);
		socket.emit('stopmatch', { lines: board.map((r) => ({ score: r.score, characters: r.names.map((n) => ({ name: n })) })) });
		info();
	});

	// -- leaderboards (answered through the acknowledgement) --
	on('Leaderboard.World', false, (d, a, ack) => { if (typeof ack === 'function') ack(worldBoard(socket, d)); });
	on('Leaderboard.Map', false, (d, a, ack) => { if (typeof ack === 'function') ack(mapBoard(socket, d)); });
	on('Leaderboard.Personal', false, (d, a, ack) => { if (typeof ack === 'function') ack(personalBoard(socket, d)); });

	// -- telemetry, kept in memory only --
	for (const ev of ['machine', 'graphics', 'NatDiscoverer.Log'])
		on(ev, false, (d) => telemetry.push({ event: ev, account: socket.data.account, data: d }));

	socket.on('disconnect', () => {
		searching = searching.filter((s) => s !== socket);
		unpair(socket, true);
		leaveMatch(socket);
		const a = account(socket);
		if (a) {
			a.sockets.delete(socket);
			if (a.sockets.size === 0) {
				quitParty(a.email);
				partyReady.delete(a.email);
				for (const [from, to] of partyInvites) {
					if (from === a.email) notify(to, 'Party.Cancel', a.email);
					if (from === a.email || to === a.email) partyInvites.delete(from);
				}
				for (const f of a.friends) notify(f, 'Account.FriendOffline', a.email);
			}
		}
		nbPlayers();
		info();
	});

	info();
});

function quitParty(email) {
	const partner = parties.get(email);
	partyReady.delete(email);
	if (!partner) return;
	parties.delete(email);
	parties.delete(partner);
	partyReady.delete(partner);
	notify(partner, 'Party.Quit', email);
}

httpServer.listen(port, '127.0.0.1', () => console.log('match server stand-in listening on 127.0.0.1:' + port));
