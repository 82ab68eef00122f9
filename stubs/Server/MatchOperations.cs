// Part of the stand-in for the game's own server application: challenges, the match list, the
// game room a player has open, downloading a match and removing one; the game commands of the
// match a player has open, kept in its state and relayed to the other player; draws.
using System;
using System.Collections.Generic;
using Battlemass.Common;

namespace Server
{
	public partial class GameServer
	{
		readonly List<Match> matches = new List<Match>();
		readonly Random random = new Random();
		int matchCount;

		/// <summary>
		/// The match of this player that the request names; otherwise refuses the request.
		/// </summary>
		Match Named(Request r)
		{
			if (!r.LoggedIn()) return null;
			string id = r.Get(ParameterCode.MatchId, string.Empty);
			Match m = matches.Find(x => x.Id == id);
			if (m == null || m.IndexOf(r.Account) < 0) {
				r.Refuse("The match was not found.");
				return null;
			}
			return m;
		}

		void GetMatchList(Request r)
		{
			if (!r.LoggedIn()) return;
			List<string> list = new List<string>();
			foreach (Match m in matches) {
				if (m.IndexOf(r.Account) >= 0) list.Add(m.ListEntry());
			}
			r.Reply(new Dictionary<byte, object>() { { ParameterCode.MatchList, list.ToArray() } });
		}

		/// <summary>
		/// A new match on the given map against the named player. The challenger has it open at once;
		/// the challenged player, if online, gets the Challenge event with its list entry.
		/// </summary>
		void CreateChallenge(Request r)
		{
			if (!r.LoggedIn()) return;
			string name = r.Get(ParameterCode.PlayerName, string.Empty).Trim();
			byte map = r.Get<byte>(ParameterCode.MapNumber, 0);
			Account other = FindByName(name);
			if (other == r.Account) {
				r.Refuse("You cannot challenge yourself.");
				return;
			}
			if (other == null) {
				r.Refuse("Player " + name + " not found.");
				return;
			}
			if (map < 1 || map >= Data.MAP_NAMES.Length) {
				r.Refuse("Unknown map.");
				return;
			}

			Match m = new Match();
			m.Id = (++matchCount).ToString();
			m.Name = "Match " + m.Id;
			m.Map = map;
			m.Players[0] = r.Account;
			m.Players[1] = other;
			if (r.Get(ParameterCode.AllowSpecialTiles, false)) m.SpecialTiles = PickSpecialTiles(map);
			matches.Add(m);
			r.Peer.Room = m;

			r.Reply(new Dictionary<byte, object>() {
				{ ParameterCode.MatchId, m.Id },
				{ ParameterCode.MapNumber, m.Map },
			});
			SendEvent(other, EventCode.Challenge, new Dictionary<byte, object>() { { ParameterCode.MatchList, m.ListEntry() } });
		}

		/// <summary>
		/// About 7% of the map's tiles, one picked at random in each equal band of the idents below
		/// the map's size.
		/// </summary>
		string PickSpecialTiles(byte map)
		{
			int size = Data.MAP_SIZES[map];
			int count = (int)Math.Ceiling(size * 0.07);
			int space = size / count;
			List<string> idents = new List<string>();
			for (int i = 0; i < count; i++) {
				idents.Add(random.Next(i * space, Math.Min((i + 1) * space, size)).ToString());
			}
			return string.Join(",", idents);
		}

		/// <summary>
		/// Opens a match of this player. The challenged player opening a challenge accepts it, and the
		/// challenger gets ChallengeAccepted.
		/// </summary>
		void JoinGameRoom(Request r)
		{
			Match m = Named(r);
			if (m == null) return;
			r.Peer.Room = m;
			r.Reply(new Dictionary<byte, object>() {
				{ ParameterCode.MatchId, m.Id },
				{ ParameterCode.MapNumber, m.Map },
			});
			if (m.IndexOf(r.Account) == 1 && m.Status == MatchStatus.Challenge) {
				m.Status = MatchStatus.Accepted;
				SendEvent(m.Players[0], EventCode.ChallengeAccepted, new Dictionary<byte, object>() { { ParameterCode.MatchId, m.Id } });
			}
		}

		void LeaveGameRoom(Request r)
		{
			r.Peer.Room = null;
			r.Reply(null);
		}

		/// <summary>
		/// The match this player has open, as GameController.LoadMatchData reads it.
		/// </summary>
		void DownloadMatch(Request r)
		{
			if (!r.LoggedIn()) return;
			Match m = r.Peer.Room;
			if (m == null || !matches.Contains(m)) {
				r.Refuse("The match was not found.");
				return;
			}
			r.Reply(new Dictionary<byte, object>() {
				{ ParameterCode.MatchBasic, m.BasicData() },
				{ ParameterCode.MatchTiles, m.TileData() },
				{ ParameterCode.MatchUnits, m.UnitData() },
				{ ParameterCode.SpecialTiles, m.SpecialTiles },
			});
		}

		/// <summary>
		/// Deletes a challenge (its maker), declines it (the challenged) or gives up a running match,
		/// which the other player wins. The other player gets NotifyMatchRemoved; both get a status
		/// line, and where the match was lost, the new scores.
		/// </summary>
		void RemoveMatch(Request r)
		{
			Match m = Named(r);
			if (m == null) return;
			Account me = r.Account;
			Account other = m.Other(me);
			string map = Data.MAP_NAMES[m.Map];
			Close(m);

			if (m.Status == MatchStatus.Challenge) {
				string mine, theirs;
				if (m.IndexOf(me) == 0) {
					mine = "2You withdrew your challenge to " + other.Name + " on " + map + ".";
					theirs = "2" + me.Name + " withdrew the challenge on " + map + ".";
				}
				else {
					mine = "2You declined the challenge of " + other.Name + " on " + map + ".";
					theirs = "2" + me.Name + " declined your challenge on " + map + ".";
				}
				me.AddStatusLine(mine);
				other.AddStatusLine(theirs);
				r.Reply(new Dictionary<byte, object>() {
					{ ParameterCode.MatchId, m.Id },
					{ ParameterCode.StatusMessages, mine },
				});
				SendEvent(other, EventCode.NotifyMatchRemoved, new Dictionary<byte, object>() {
					{ ParameterCode.MatchId, m.Id },
					{ ParameterCode.StatusMessages, theirs },
				});
			}
			else {
				me.Quits++;
				other.Wins++;
				Account.Rate(other, me, 1.0);
				string mine = "0You gave up the match against " + other.Name + " on " + map + ".";
				string theirs = "1" + me.Name + " gave up. You won the match on " + map + ".";
				me.AddStatusLine(mine);
				other.AddStatusLine(theirs);
				r.Reply(new Dictionary<byte, object>() {
					{ ParameterCode.MatchId, m.Id },
					{ ParameterCode.StatusMessages, mine },
					{ ParameterCode.PlayerScore, me.Score },
				});
				// CommandHelper "1": the receiver's side won.
				SendEvent(other, EventCode.NotifyMatchRemoved, new Dictionary<byte, object>() {
					{ ParameterCode.MatchId, m.Id },
					{ ParameterCode.CommandHelper, "1" },
				});
				SendEvent(other, EventCode.UpdateStatusScore, new Dictionary<byte, object>() {
					{ ParameterCode.StatusMessages, theirs },
					{ ParameterCode.PlayerScore, other.Score },
				});
			}
		}

		/// <summary>
		/// The match goes from the list and from the game room of each player who has it open.
		/// </summary>
		void Close(Match m)
		{
			matches.Remove(m);
			foreach (Account a in m.Players) {
				if (a.Peer != null && a.Peer.Room == m) a.Peer.Room = null;
			}
		}

		/// <summary>
		/// The match this player has open, when it is running and his turn in it; otherwise refuses
		/// the request. The game's commands carry no match id.
		/// </summary>
		Match Turn(Request r)
		{
			if (!r.LoggedIn()) return null;
			Match m = r.Peer.Room;
			if (m == null || !matches.Contains(m) || m.Status != MatchStatus.Accepted || m.IndexOf(r.Account) != m.PlayerToMove) {
				r.Refuse("It is not your turn.");
				return null;
			}
			return m;
		}

		/// <summary>
		/// A game event to each player of m but one (null: both) who has m open.
		/// </summary>
		static void Relay(Match m, Account except, EventCode code, Dictionary<byte, object> parameters)
		{
			foreach (Account a in m.Players) {
				if (a != except && a.Peer != null && a.Peer.Room == m) a.Peer.SendEvent((byte)code, parameters);
			}
		}

		/// <summary>
		/// A unit walks to a tile; CommandHelper is the number of tiles it walked.
		/// </summary>
		void GameMoveCommand(Request r)
		{
			Match m = Turn(r);
			if (m == null) return;
			Match.Unit u = m.Find(m.PlayerToMove, r.Get(ParameterCode.UnitIdent, 0));
			string tile = r.Get(ParameterCode.TileIdent, string.Empty);
			if (u == null || tile.Length == 0) {
				r.Refuse("Unknown unit or tile.");
				return;
			}
			u.Tile = tile;
			u.Moves -= Math.Min(u.Moves, r.Get<byte>(ParameterCode.CommandHelper, 0));
			r.Reply(null);
			Relay(m, r.Account, EventCode.GameMoveCommand, new Dictionary<byte, object>() {
				{ ParameterCode.TileIdent, tile },
				{ ParameterCode.UnitIdent, u.Ident },
			});
		}

		/// <summary>
		/// A unit attacks an enemy unit, or the enemy main base (-1); CommandHelper is the damage.
		/// </summary>
		void GameAttackCommand(Request r)
		{
			Match m = Turn(r);
			if (m == null) return;
			int me = m.PlayerToMove, other = 1 - me;
			Match.Unit attacker = m.Find(me, r.Get(ParameterCode.UnitIdent, 0));
			int target = r.Get(ParameterCode.Unit2Ident, 0);
			Match.Unit hit = m.Find(other, target);
			if (attacker == null || attacker.Attacked > 0 || (hit == null && target != -1)) {
				r.Refuse("Unknown unit.");
				return;
			}
			int damage = r.Get<byte>(ParameterCode.CommandHelper, 0);
			attacker.Attacked = 1;
			r.Reply(null);
			Dictionary<byte, object> attack = new Dictionary<byte, object>() {
				{ ParameterCode.UnitIdent, attacker.Ident },
				{ ParameterCode.Unit2Ident, target },
			};
			if (hit != null) {
				if ((hit.Hp -= damage) <= 0) m.Remove(hit);
			}
			else if ((m.MainBase[other] = Math.Max(0, m.MainBase[other] - damage)) == 0) {
				Won(m, me, attack);
				return;
			}
			Relay(m, r.Account, EventCode.GameAttackCommand, attack);
		}

		/// <summary>
		/// The attack that destroyed a main base ends the match. Its event names the winner (1 or 2)
		/// and carries the loser's status line and score; a loser who has not the match open gets
		/// NotifyMatchRemoved instead. The winner gets UpdateStatusScore.
		/// </summary>
		void Won(Match m, int winner, Dictionary<byte, object> attack)
		{
			Account w = m.Players[winner], l = m.Players[1 - winner];
			string map = Data.MAP_NAMES[m.Map];
			m.Status = winner == 0 ? MatchStatus.WinnerPlayer1 : MatchStatus.WinnerPlayer2;
			w.Wins++;
			l.Losses++;
			Account.Rate(w, l, 1.0);
			string won = "1You destroyed the base of " + l.Name + " and won the match on " + map + ".";
			string lost = "0" + w.Name + " destroyed your base. You lost the match on " + map + ".";
			w.AddStatusLine(won);
			l.AddStatusLine(lost);
			if (l.Peer != null && l.Peer.Room == m) {
				attack[ParameterCode.CommandHelper] = (byte)(winner + 1);
				attack[ParameterCode.StatusMessages] = lost;
				attack[ParameterCode.PlayerScore] = l.Score;
				Relay(m, w, EventCode.GameAttackCommand, attack);
			}
			else {
				SendEvent(l, EventCode.NotifyMatchRemoved, new Dictionary<byte, object>() {
					{ ParameterCode.MatchId, m.Id },
					{ ParameterCode.StatusMessages, lost },
					{ ParameterCode.PlayerScore, l.Score },
				});
			}
			SendEvent(w, EventCode.UpdateStatusScore, new Dictionary<byte, object>() {
				{ ParameterCode.StatusMessages, won },
				{ ParameterCode.PlayerScore, w.Score },
			});
			Close(m);
		}

		/// <summary>
		/// A harvester harvests a full tile: the tile drops to 3 HP and the player gains its edon
		/// (2 on a special tile, else 1).
		/// </summary>
		void GameHarvestCommand(Request r)
		{
			Match m = Turn(r);
			if (m == null) return;
			Match.Unit u = m.Find(m.PlayerToMove, r.Get(ParameterCode.UnitIdent, 0));
			string tile = r.Get(ParameterCode.TileIdent, string.Empty);
			if (u == null || u.Attacked > 0 || tile.Length == 0 || m.TileHp.ContainsKey(tile)) {
				r.Refuse("This tile cannot be harvested.");
				return;
			}
			u.Attacked = 1;
			m.TileHp[tile] = 3;
			m.Edon[m.PlayerToMove] += Array.IndexOf(m.SpecialTiles.Split(','), tile) >= 0 ? 2 : 1;
			r.Reply(null);
			Relay(m, r.Account, EventCode.GameHarvestCommand, new Dictionary<byte, object>() {
				{ ParameterCode.TileIdent, tile },
				{ ParameterCode.UnitIdent, u.Ident },
			});
		}

		/// <summary>
		/// A unit is built by the unit UnitIdent names (the main base is 0); an engineer is used up.
		/// Both players get the build with the new unit's ident; the builder's game only takes the
		/// ident from it.
		/// </summary>
		void GameBuildCommand(Request r)
		{
			Match m = Turn(r);
			if (m == null) return;
			int me = m.PlayerToMove;
			byte id = r.Get<byte>(ParameterCode.UnitId, 0);
			string tile = r.Get(ParameterCode.TileIdent, string.Empty);
			int builder = r.Get(ParameterCode.UnitIdent, 0);
			if (id < 1 || id >= Data.EdonCost.Length || tile.Length == 0 || m.Edon[me] < Data.EdonCost[id]) {
				r.Refuse("This unit cannot be built.");
				return;
			}
			Match.Unit engineer = m.Find(me, builder);
			if (engineer != null && engineer.Id == 1) m.Remove(engineer);
			Match.Unit u = m.Build(me, id, tile);
			r.Reply(null);
			Relay(m, null, EventCode.GameBuildCommand, new Dictionary<byte, object>() {
				{ ParameterCode.TileIdent, tile },
				{ ParameterCode.UnitId, id },
				{ ParameterCode.UnitIdent, u.Ident },
				{ ParameterCode.Unit2Ident, builder },
				{ ParameterCode.UnitOwner, (byte)me },
			});
		}

		/// <summary>
		/// A land unit goes aboard a carrier (Unit2Ident), or, when that carrier carries it, leaves
		/// it onto the carrier's tile (CommandHelper true in the event).
		/// </summary>
		void GameCarrierCommand(Request r)
		{
			Match m = Turn(r);
			if (m == null) return;
			Match.Unit cargo = m.Find(m.PlayerToMove, r.Get(ParameterCode.UnitIdent, 0));
			Match.Unit carrier = m.Find(m.PlayerToMove, r.Get(ParameterCode.Unit2Ident, 0));
			if (cargo == null || carrier == null) {
				r.Refuse("Unknown unit.");
				return;
			}
			bool unload = cargo.Carrier == carrier.Ident;
			cargo.Carrier = unload ? 0 : carrier.Ident;
			cargo.Tile = carrier.Tile;
			r.Reply(null);
			Relay(m, r.Account, EventCode.GameCarrierCommand, new Dictionary<byte, object>() {
				{ ParameterCode.UnitIdent, cargo.Ident },
				{ ParameterCode.Unit2Ident, carrier.Ident },
				{ ParameterCode.CommandHelper, unload },
			});
		}

		/// <summary>
		/// The combat phase gives way to the harvest phase, that to the build phase.
		/// </summary>
		void GameNextPhase(Request r)
		{
			Match m = Turn(r);
			if (m == null) return;
			if (m.Phase == Phase.Build) {
				r.Refuse("The build phase ends with the turn.");
				return;
			}
			m.Phase++;
			r.Reply(null);
			Relay(m, null, EventCode.GameNextPhase, new Dictionary<byte, object>() { { ParameterCode.Phase, (byte)m.Phase } });
		}

		/// <summary>
		/// The turn goes to the other player (see Match.EndTurn). Both get GameEndTurn with the
		/// units to check their boards against; the player to move gets NotifyTurnChange.
		/// </summary>
		void GameEndTurn(Request r)
		{
			Match m = Turn(r);
			if (m == null) return;
			m.EndTurn();
			r.Reply(null);
			Relay(m, null, EventCode.GameEndTurn, new Dictionary<byte, object>() {
				{ ParameterCode.TurnNumber, m.Turn },
				{ ParameterCode.PlayerTurn, (byte)m.PlayerToMove },
				{ ParameterCode.Edon, (byte)m.Edon[0] },
				{ ParameterCode.Edon2, (byte)m.Edon[1] },
				{ ParameterCode.SyncData, m.SyncData() },
			});
			SendEvent(m.Players[m.PlayerToMove], EventCode.NotifyTurnChange, new Dictionary<byte, object>() {
				{ ParameterCode.MatchId, m.Id },
				{ ParameterCode.TurnNumber, m.Turn },
				{ ParameterCode.PlayerTurn, true },
			});
		}

		/// <summary>
		/// The other player, if he has the match open, is asked to accept a draw.
		/// </summary>
		void RequestDraw(Request r)
		{
			Match m = Named(r);
			if (m == null) return;
			if (m.Status != MatchStatus.Accepted) {
				r.Refuse("The match has not started.");
				return;
			}
			m.DrawAskedBy = r.Account;
			r.Reply(null);
			SendEvent(m.Other(r.Account), EventCode.RequestDraw, new Dictionary<byte, object>() { { ParameterCode.MatchId, m.Id } });
		}

		/// <summary>
		/// The answer to the other player's draw request ends the match as a draw: both get
		/// ConfirmDraw with their status line and score.
		/// </summary>
		void ConfirmDraw(Request r)
		{
			Match m = Named(r);
			if (m == null) return;
			if (m.DrawAskedBy != m.Other(r.Account)) {
				r.Refuse("No draw was requested.");
				return;
			}
			m.Status = MatchStatus.Draw;
			Close(m);
			Account.Rate(r.Account, m.Other(r.Account), 0.5);
			r.Reply(new Dictionary<byte, object>() { { ParameterCode.MatchId, m.Id } });
			foreach (Account a in m.Players) {
				string line = "2The match against " + m.Other(a).Name + " on " + Data.MAP_NAMES[m.Map] + " ended in a draw.";
				a.Draws++;
				a.AddStatusLine(line);
				SendEvent(a, EventCode.ConfirmDraw, new Dictionary<byte, object>() {
					{ ParameterCode.MatchId, m.Id },
					{ ParameterCode.StatusMessages, line },
					{ ParameterCode.PlayerScore, a.Score },
				});
			}
		}
	}
}
