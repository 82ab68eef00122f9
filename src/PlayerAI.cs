/// <summary>
/// The computer opponent.
/// </summary>
public class PlayerAI : Player
{
	public PlayerAI(bool is_player_one, bool is_blue, string id, string name, GameController game)
		: base(is_player_one, is_blue, id, name, game)
	{
	}
}
