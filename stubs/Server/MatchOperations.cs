// Part of the stand-in for the game's own server application: challenges, the match list, the
// game room a player has open, downloading a match and removing one.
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

		Match FindMatch(string id)
		{
			return matches.Find(m => m.Id == id);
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
			m.SpecialTilesAllowed = r.Get(ParameterCode.AllowSpecialTiles, false);
			if (m.SpecialTilesAllowed) m.SpecialTiles = PickSpecialTiles(map);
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
			if (!r.LoggedIn()) return;
			Match m = FindMatch(r.Get(ParameterCode.MatchId, string.Empty));
			if (m == null || m.IndexOf(r.Account) < 0) {
				r.Refuse("The match was not found.");
				return;
			}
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
			if (!r.LoggedIn()) return;
			Account me = r.Account;
			Match m = FindMatch(r.Get(ParameterCode.MatchId, string.Empty));
			if (m == null || m.IndexOf(me) < 0) {
				r.Refuse("The match was not found.");
				return;
			}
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
	}
}
