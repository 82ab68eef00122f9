/*
 * Byte keys for operation and event parameters, primary keys running 0 to 35 with no gaps. As
 * const bytes they need no cast where a byte key is expected. The second block only renames these
 * keys, so several names share one key and cannot appear as separate entries in one parameter set.
 */
namespace Battlemass.Common
{
    public static class ParameterCode
    {
        public const byte None = 0;
        //Operations
        public const byte Version = 1;
        //Operation Login / Register
        public const byte Nm = 2;
        public const byte Pw = 3;
        public const byte NewPw = 4;
        //Login / Game / Chat
        public const byte PlayerNumber = 5;
        public const byte PlayerName = 6;
        public const byte PlayerStatus = 7;
        public const byte PlayerScore = 8;
        //Chat
        public const byte RoomNumber = 9;
        public const byte RoomName = 10;
        public const byte Message = 11;
        public const byte PlayerList = 12;
        public const byte MatchList = 13;
        public const byte StatusMessages = 14;
        public const byte Top10Players = 15;
        public const byte MapNumber = 16;
        public const byte AllowSpecialTiles = 17;
        //Game
        public const byte MatchId = 18;
        public const byte MatchBasic = 19;
        public const byte MatchTiles = 20;
        public const byte MatchUnits = 21;
        public const byte SpecialTiles = 22;
        public const byte TurnNumber = 23;
        public const byte PlayerTurn = 24;
        public const byte Phase = 25;
        public const byte Edon = 26;
        public const byte Edon2 = 27;
        public const byte TileIdent = 28;
        public const byte UnitIdent = 29;
        public const byte Unit2Ident = 30;
        public const byte UnitId = 31;
        public const byte UnitOwner = 32;
        public const byte CommandHelper = 33;
        public const byte SyncData = 34;
        public const byte NewsTopics = 35;
        //Names the game's callers use for the keys above
        public const byte Email = Nm, Password = Pw, NewPassword = NewPw;
        public const byte UserName = PlayerName, PublicUserName = PlayerName;
        /// <summary>
        /// News maps to StatusMessages (14), not to NewsTopics, and key 35 is named MatchData on
        /// the next line.
        /// </summary>
        public const byte PlayerID = PlayerNumber, Score = PlayerScore, News = StatusMessages, ScoreList = Top10Players;
        public const byte MatchData = NewsTopics, MapId = MapNumber, EnableSpecialTiles = AllowSpecialTiles;
        public const byte MatchIdent = MatchId, GameSessionInfo = MatchList, MatchBasicData = MatchBasic;
        public const byte MatchTileData = MatchTiles, MatchPlayerUnitData = MatchUnits, SpecialTileData = SpecialTiles;
        /// <summary>
        /// MatchCurrentPlayer and YourTurn are both 24, so a message carries only one value for
        /// them.
        /// </summary>
        public const byte MatchCurrentRound = TurnNumber, MatchCurrentPlayer = PlayerTurn, YourTurn = PlayerTurn;
        public const byte MatchPlayer1Edon = Edon, MatchPlayer2Edon = Edon2, MatchSyncData = SyncData;
        /// <summary>
        /// The loader, target and using-unit idents all share key 30, so an operation carries at
        /// most one of them beside UnitIdent (29).
        /// </summary>
        public const byte TheLoaderUnitIdent = Unit2Ident, TargetUnitIdent = Unit2Ident, UnitUsingIdent = Unit2Ident;
        /// <summary>
        /// Error shares key 11 with Message, so an error text and a chat message cannot both travel
        /// in one set, and Normal and MatchGameOwer share key 33.
        /// </summary>
        public const byte UnitOwnerId = UnitOwner, Normal = CommandHelper, MatchGameOwer = CommandHelper, Error = Message;
    }
}
