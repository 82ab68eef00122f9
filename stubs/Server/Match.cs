// Part of the stand-in for the game's own server application: one match between two accounts and
// its state, encoded as the game's lobby and GameController read it.
using System.Text;
using Battlemass.Common;

namespace Server
{
	public class Match
	{
		public string Id;
		public string Name;
		public byte Map;
		public bool SpecialTilesAllowed;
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

		/// <summary>
		/// Units as DecodeAndLoadUnits reads them ("ident,id,owner,tile,hp,moves,attacked,carried"
		/// joined by ';'); the main bases are not listed. None until units are built.
		/// </summary>
		public string UnitData()
		{
			return string.Empty;
		}

		/// <summary>
		/// Tile HP as DecodeAndLoadTiles reads it ("ident:hp" joined by ','); untouched tiles are
		/// not listed.
		/// </summary>
		public string TileData()
		{
			return string.Empty;
		}
	}
}
