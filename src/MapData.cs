/*
 * Holds the level's NavMesh, found at Start by scene object name, and runs map-wide tile
 * operations over its node list: finding the player spawn tiles, advancing decay on partly
 * harvested tiles, and turning tiles into extra-edon tiles either at random or by ident. Every
 * method after Start dereferences navMesh, so it must already have been found.
 */
using UnityEngine;

public class MapData : MonoBehaviour
{	
	public NavMesh navMesh { get; private set; }
	
	void Start()
	{
		// In the editor, starting this scene without a Lobby object switches to the "lobby" scene
		// instead of setting up the map.
		if ( Application.isEditor && FindObjectOfType( typeof(Lobby) ) == null)
		{
			Application.LoadLevel( "lobby" );
		}
		else
		{
			var nodelist = GameObject.Find( "NavMesh" );
			if ( nodelist != null )
			{
				navMesh = nodelist.GetComponent<NavMesh>();
			}

			if (navMesh == null)
			{
				Debug.LogError( "No NavMesh found!" );
			}
		}
	}

	/// <summary>
	/// Slot 0 is the player-one spawn and slot 1 the player-two spawn; a missing spawn leaves null,
	/// and a later duplicate overwrites an earlier one.
	/// </summary>
	public NavNode[] PlayerStartNodes()
	{
		NavNode[] ret = new NavNode[2];

		foreach (var node in navMesh.Nodes)
		{
			if (node.tileType == NavNode.TileType.spawn_player1 )
			{
				ret[0] = node;
			}
			else if (node.tileType == NavNode.TileType.spawn_player2)
			{
				ret[1] = node;
			}
		}

		return ret;
	}

	public void UpdateTilesDecay( GameObject decayFxFab )
	{
		foreach (var  node in navMesh.Nodes)
		{
			// Only normal tiles already below full HP (1 to 3) decay, by one HP per call; at 0,
			// any land unit is destroyed with an explosion and the tile becomes air.
			if ( node.HP < 4 && node.HP > 0 && node.tileType == NavNode.TileType.normal )
			{
				node.HP--;
				node.UpdateTileArt();
				GameObject.Instantiate( decayFxFab, node.transform.position + new Vector3(0, 0.4f, 0), Quaternion.identity );

				if (node.HP == 0)
				{
					if ( node.landUnit != null )
					{
						node.landUnit.owner.DestroyUnit( node.landUnit, true );
					}

					node.tileType = NavNode.TileType.air;
				}
			}
		}
	}

	public void CreateRandomSpecialTiles( GameObject[] specialTileFx )
	{
		// About 7% of the nodes, rounded up, with the list cut into equal bands and one random
		// pick per band. With 50 nodes: ceil(3.5) = 4 picks and space 12, giving bands 0-11,
		// 12-23, 24-35 and 36-47, so nodes 48-49 are never picked.
		int toGenerate = (int)Mathf.Ceil( navMesh.Nodes.Count * 0.07f );
		int space = navMesh.Nodes.Count / toGenerate;

		for ( int i = 0; i < toGenerate; ++i )
		{
			var start = i * space;
			var end = (i + 1) * space;
			if ( end > navMesh.Nodes.Count )
				end = navMesh.Nodes.Count;

			var idx = Random.Range( start, end );

			int fxIdx = 0;
			// fxIdx stays 0 unless opt_plants is 1, in which case it is 1 to 5 because the upper
			// bound is exclusive.
			if ( Game.Instance.opt_plants == 1 )
			{
				fxIdx = Random.Range( 1, 6 );
			}

			navMesh.Nodes[idx].MakeSpecial_ExtraEdon( 2, specialTileFx[fxIdx] );
		}
	}

	public void CreateSpecialTiles( GameObject[] specialTileFx, string[] idents )
	{
		foreach (var ident in idents)
		{
			if(string.IsNullOrEmpty(ident)) continue;

			NavNode node;
			if( (node = navMesh.FindNode( ident )) != null )
			{
				int fxIdx = 0;
				if ( Game.Instance.opt_plants == 1 )
				{
					fxIdx = Random.Range( 1, 6 );
				}

				node.MakeSpecial_ExtraEdon( 2, specialTileFx[fxIdx] );
			}
		}
	}
}
