namespace Battlemass.Common
{
    /// <summary>
    /// Byte keys for request and event parameters. Both sides look up values by these numbers, so
    /// changing one silently mismatches the data. New keys belong at the end.
    /// </summary>
    public enum ParameterCode : byte
    {
        None = 0,
        //Operations
        Version = 1,
        //Operation Login / Register
        Nm = 2,
        Pw = 3,
        NewPw = 4,
        //Login / Game / Chat
        PlayerNumber = 5,
        PlayerName = 6,
        PlayerStatus = 7,
        PlayerScore = 8,
        //Chat
        RoomNumber = 9,
        RoomName = 10,
        Message = 11,
        PlayerList = 12,
        MatchList = 13,
        StatusMessages = 14,
        Top10Players = 15,
        MapNumber = 16,
        AllowSpecialTiles = 17,
        //Game
        MatchId = 18,
        MatchBasic = 19,
        MatchTiles = 20,
        MatchUnits = 21,
        SpecialTiles = 22,
        TurnNumber = 23,
        PlayerTurn = 24,
        Phase = 25,
        Edon = 26,
        Edon2 = 27,
        TileIdent = 28,
        UnitIdent = 29,
        Unit2Ident = 30,
        UnitId = 31,
        UnitOwner = 32,
        CommandHelper = 33,
        SyncData = 34,
        NewsTopics = 35
    }
}
