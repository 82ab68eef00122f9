// Part of the stand-in for the game's own server application: one match between two accounts and
// its state, kept from the commands the players send and encoded as the game's lobby and
// GameController read it.
using System.Collections.Generic;
using System.Text;
using Battlemass.Common;

namespace Server
{
	public class Match
	{
		public string Id;
		public string Name;
		public byte Map;
		/// <summary>Tile idents with extra edon, comma separated; empty when not allowed.</summary>
		public string SpecialTiles = string.Empty;

		public MatchStatus Status = MatchStatus.Challenge;
		public int Turn = 1;
		/// <summary>Index of the player to move: a challenge waits on player 2, who also moves first.</summary>
		public int PlayerToMove = 1;
		public Phase Phase = Phase.Combat;

		/// <summary>[0] made the challenge, [1] was challenged.</summary>
		public readonly Account[] Players = new Account[2];
		public readonly int[] Edon = { 5, 5 };
		/// <summary>Both main bases' HP: LoadMatchData spawns them with it (a main base has no ident: -1 stands for it).</summary>
		public readonly int[] MainBase = { Data.StartHP[2], Data.StartHP[2] };
		/// <summary>The ident the next built unit gets.</summary>
		public int NextUnitIdent = 3;
		/// <summary>The player who asked for a draw, until the turn ends.</summary>
		public Account DrawAskedBy;

		/// <summary>A built unit; Carrier is the ident of the unit carrying it, or 0.</summary>
		public class Unit
		{
			public int Ident, Id, Owner, Hp, Moves, Attacked, Carrier;
			public string Tile;
		}

		public readonly List<Unit> Units = new List<Unit>();
		/// <summary>HP of the harvested tiles by ident; a tile not listed is full (4).</summary>
		public readonly Dictionary<string, int> TileHp = new Dictionary<string, int>();

		/// <summary>Each unit's moves by id, as the game's unit prefabs hold them (Data has no such table).</summary>
		static readonly int[] FullMoves = { 0, 2, 0, 0, 4, 2, 1, 2, 3, 5 };

		public int IndexOf(Account a)
		{
			if (Players[0] == a) return 0;
			if (Players[1] == a) return 1;
			return -1;
		}

		public Account Other(Account a)
		{
			return Players[0] == a ? Players[1] : Players[0];
		}

		/// <summary>
		/// The lobby's list entry: "id,name,map,status,player1,player2,turn,player to move".
		/// </summary>
		public string ListEntry()
		{
			return Id + "," + Name + "," + Map + "," + (byte)Status + "," + Players[0].Name + "," + Players[1].Name + "," + Turn + "," + PlayerToMove;
		}

		/// <summary>
		/// What GameController.LoadMatchData splits: status, turn, player to move, phase, both ids,
		/// both names, both edon, both main bases' HP.
		/// </summary>
		public string BasicData()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append((byte)Status).Append(',').Append(Turn).Append(',').Append(PlayerToMove).Append(',').Append((byte)Phase);
			sb.Append(',').Append(Players[0].Id).Append(',').Append(Players[1].Id);
			sb.Append(',').Append(Players[0].Name).Append(',').Append(Players[1].Name);
			sb.Append(',').Append(Edon[0]).Append(',').Append(Edon[1]);
			sb.Append(',').Append(MainBase[0]).Append(',').Append(MainBase[1]);
			return sb.ToString();
		}

		public Unit Find(int owner, int ident)
		{
			return Units.Find(u => u.Owner == owner && u.Ident == ident);
		}

		/// <summary>
		/// A new unit with the next ident, full HP and moves; the builder pays its edon. A building
		/// makes its tile full again (the game turns it into a no-harvest tile).
		/// </summary>
		public Unit Build(int owner, byte id, string tile)
		{
			Unit u = new Unit() { Ident = NextUnitIdent++, Id = id, Owner = owner, Tile = tile, Hp = Data.StartHP[id], Moves = FullMoves[id] };
			Units.Add(u);
			Edon[owner] -= Data.EdonCost[id];
			if (id == 2 || id == 3) TileHp.Remove(tile);
			return u;
		}

		/// <summary>A unit goes, and the unit it carries with it.</summary>
		public void Remove(Unit u)
		{
			Units.Remove(u);
			Units.RemoveAll(c => c.Owner == u.Owner && c.Carrier == u.Ident);
		}

		/// <summary>
		/// The other player moves: a new turn, the combat phase, one edon, his units' moves and
		/// attacks back; each harvested tile loses one HP, and a tile at 0 (air) takes the land
		/// unit on it.
		/// </summary>
		public void EndTurn()
		{
			Turn++;
			PlayerToMove = 1 - PlayerToMove;
			Phase = Phase.Combat;
			Edon[PlayerToMove]++;
			DrawAskedBy = null;
			foreach (Unit u in Units) {
				if (u.Owner == PlayerToMove) {
					u.Moves = FullMoves[u.Id];
					u.Attacked = 0;
				}
			}
			foreach (string tile in new List<string>(TileHp.Keys)) {
				if (TileHp[tile] == 0) continue;
				if (--TileHp[tile] == 0) Units.RemoveAll(u => u.Tile == tile && u.Carrier == 0 && Data.LandUnit[u.Id]);
			}
		}

		/// <summary>
		/// What the end of a turn is checked against: "ident:tile,..." of each player's units that
		/// stand on a tile, player 1's then player 2's, joined by ';'.
		/// </summary>
		public string SyncData()
		{
			string[] sides = new string[2];
			for (int i = 0; i < 2; i++) {
				List<string> list = new List<string>();
				foreach (Unit u in Units) {
					if (u.Owner == i && u.Carrier == 0) list.Add(u.Ident + ":" + u.Tile);
				}
				sides[i] = string.Join(",", list);
			}
			return sides[0] + ";" + sides[1];
		}

		/// <summary>
		/// Units as DecodeAndLoadUnits reads them ("ident,id,owner,tile,hp,moves,attacked,carried"
		/// joined by ';'); the main bases are not listed.
		/// </summary>
		public string UnitData()
		{
			List<string> list = new List<string>();
			foreach (Unit u in Units) {
				list.Add(string.Join(",", u.Ident, u.Id, u.Owner, u.Tile, u.Hp, u.Moves, u.Attacked, u.Carrier));
			}
			return string.Join(";", list);
		}

		/// <summary>
		/// Tile HP as DecodeAndLoadTiles reads it ("ident:hp" joined by ','); full tiles are not
		/// listed.
		/// </summary>
		public string TileData()
		{
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, int> t in TileHp) list.Add(t.Key + ":" + t.Value);
			return string.Join(",", list);
		}
	}
}
