// Registers the placeholder scenes by name and index, as the player's build settings do, and
// loads the first one.
using UnityEngine;

public static class Scenes
{
	public static void Boot()
	{
		Engine.AddScene("lobby", LobbyScene.Build);
		Engine.AddScene("game_front_page", LobbyScene.BuildFrontPage);
		Engine.AddScene("map_main", MapScenes.BuildMapMain);
		for (int i = 1; i <= 10; i++)
		{
			int map = i;
			Engine.AddScene(map.ToString("000"), () => MapScenes.BuildMap(map));
		}
		Engine.AddScene("tutorial", MapScenes.BuildTutorial);
		Engine.LoadScene("lobby");
	}
}
