/// <summary>
/// Remote player that only forwards its constructor arguments to Player and overrides nothing.
/// </summary>
public class PlayerRemote : Player
{
	public PlayerRemote(bool is_player_one, bool is_blue, string id, string name, GameController game) 
		: base(is_player_one, is_blue, id, name, game)
	{		
	}
}
