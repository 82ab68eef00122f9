/*
 * Represents one map tile: its type, HP, edon value, land and air occupants, and up to six links
 * to adjacent tiles. Most queries spread outward recursively through nodeLinks with a depth
 * counter. Several of them (neighbour lists, harvester influence, harvest counts) mark visited
 * tiles in DepthTouched, which must be cleared, as ResetDepthTouched does, before a fresh pass.
 * Tile art under tileArt is switched by HP, and the path-search data set by NavMesh lives in
 * pathParent, pathG and pathF.
 */
using UnityEngine;
using System.Collections.Generic;

public class NavNode : MonoBehaviour
{
	public enum TileType
	{
		air = 0,
		normal,		
		wall,
		no_harvest,
		spawn_player1,
		spawn_player2		
	}	

	public Renderer ren;
	public Animation ani;
	
	public Transform tileArt;	
	public Transform wallArt;


	public TileType tileType; 

	[HideInInspector]
	public Unit landUnit;
	
	[HideInInspector]
	public Unit airUnit;
	
	[HideInInspector]
	public int HP = 4;
	
	[HideInInspector]
	public int edon_value = 1;

	public int DepthTouched { get; set; }
	public int HarvesterInfluence { get; set; }
	public int InfluenceAddedThisRound { get; set; }

	/// <summary>
	/// Reads ren, the renderer that Show and Hide toggle.
	/// </summary>
	public bool IsVisible { get { return ren.enabled; } }
	private string ident = "0";
	public string Ident { get { return ident; } }

	NavNode pathParent;
	int pathG;
	int pathF;

	public NavNode[] nodeLinks = new NavNode[6];

	void Start()
	{
		DepthTouched = 0;
		HarvesterInfluence = 0;
		InfluenceAddedThisRound = 0;
		edon_value = 1;
		// The ident is the object name without "navpoint"; for example, "navpoint12" gives "12",
		// which is what NavMesh.FindNode matches.
		ident = name.Replace( "navpoint", string.Empty );

		ren.enabled = false;
		// A tile with no tile art becomes air with HP 0, unless it is a wall that has wall art.
		if (tileArt == null)
		{
			if (tileType != NavNode.TileType.wall || wallArt == null)
			{
				HP = 0;
				tileType = NavNode.TileType.air;
			}
			else
			{ HP = 4; }
		}
		else
		{ HP = 4; }

		if ( HP < 4 )
		{ HarvesterInfluence = 100; }
	}

	void OnDrawGizmos()
	{
		if (tileType == NavNode.TileType.spawn_player1 || tileType == NavNode.TileType.spawn_player2)
		{
			Gizmos.color = tileType == NavNode.TileType.spawn_player1 ? Color.green : Color.red;
		}
		else
		{
			Gizmos.color = Game.C_BLUE;
		}
		Gizmos.DrawCube( transform.position + new Vector3( 0, 0.3f, 0 ), new Vector3( 0.8f, 2, 0.8f ) );
	}

	/// <summary>
	/// Influence is 100 unless the tile is normal and at full HP; such a tile gets 0, or -1 when
	/// edon_value exceeds 1.
	/// </summary>
	public void ResetInfluences()
	{
		DepthTouched = 0;
		HarvesterInfluence = 100;
		if ( tileType == TileType.normal && HP == 4 )
		{
			HarvesterInfluence = 0;
			if ( edon_value > 1 )
			{
				HarvesterInfluence = -1;
			}
		}

		InfluenceAddedThisRound = 0;
	}

	/// <summary>
	/// Clears DepthTouched and InfluenceAddedThisRound on this node and on every node within depth
	/// links; depth 0 clears only this node.
	/// </summary>
	public void ResetDepthTouched( int depth )
	{
		DepthTouched = 0;
		InfluenceAddedThisRound = 0;
		depth--;
		if (depth < 0)
		{
			return;
		}

		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				node.ResetDepthTouched( depth );				
			}
		}
	}

	/// <summary>
	/// In one pass, each neighbour's influence rises to the highest depth that reaches it, because
	/// InfluenceAddedThisRound holds what was already added. A neighbour reached at depth 1 and
	/// later at depth 3 gets 1 and then 2 more, 3 in total. Tiles with edon_value above 1 lose one
	/// point per increase, clamped at -1.
	/// </summary>
	public void UpdateHarvesterInfluence( int depth )
	{
		if (DepthTouched < depth)
		{
			DepthTouched = depth;
			HarvesterInfluence += depth;
		}

		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				if (node.DepthTouched >= depth)
				{
					continue;
				}

				node.DepthTouched = depth;
				node.HarvesterInfluence += depth- node.InfluenceAddedThisRound;
				node.InfluenceAddedThisRound = depth;

				if ( node.edon_value > 1 )
				{
					node.HarvesterInfluence--;
					if ( node.HarvesterInfluence < -1 )
						node.HarvesterInfluence = -1;
				}
			}
		}

		depth--;

		if (depth > 0)
		{
			foreach (var node in nodeLinks)
			{
				if (node != null)
				{
					node.UpdateHarvesterInfluence( depth );
				}				
			}
		}
	}	

	/// <summary>
	/// Walls and building tiles are marked but not added, so a later route does not pick them up
	/// either; recursion still passes through them.
	/// </summary>
	void _GetListOfNeighbours( int depth, ref List<NavNode> res )
	{
		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				if (node.DepthTouched > 0)
				{
					continue;
				}

				node.DepthTouched = depth;

				if ( node.tileType == NavNode.TileType.wall ) continue;
				if ( node.landUnit != null && node.landUnit.type == Game.UnitType.Building ) continue;
				
				res.Add( node );				
			}
		}

		depth--;

		if ( depth > 0 )
		{
			foreach (var node in nodeLinks)
			{
				if (node != null)
				{
					node._GetListOfNeighbours( depth, ref res );
				}
			}
		}
	}

	/// <summary>
	/// The start node itself is never marked, so with depth 2 or more it is added when a
	/// neighbour's pass reaches back to it.
	/// </summary>
	public List<NavNode> GetListOfNeighbours( int depth )
	{
		ResetDepthTouched( depth );

		var res = new List<NavNode>();
		_GetListOfNeighbours( depth, ref res );
		
		return res;
	}

	/// <summary>
	/// Removes only the first matching link.
	/// </summary>
	public void UnlinkWith( NavNode node )
	{
		for ( int i = 0; i < nodeLinks.Length; ++i )
		{
			if (nodeLinks[i] == node)
			{
				nodeLinks[i] = null;
				break;
			}
		}
	}

	public NavNode GetValidNeighbour()
	{
		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				return node;
			}
		}

		return null;
	}

	/// <summary>
	/// Flyers need a free air slot, a non-wall tile and no land unit other than a Mech. Other units
	/// need a free land slot on a normal or no_harvest tile. Buildings are refused on no_harvest,
	/// Mechs may share a tile with an air unit, and any other type needs the air slot empty.
	/// </summary>
	public bool CanBuildUnitOn( Unit unit )
	{
		if (unit.type == Game.UnitType.Flyer)
		{
			if (airUnit == null && tileType != TileType.wall )
			{
				if (landUnit != null)
				{
					if (landUnit.type == Game.UnitType.Mech)					
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
		}
		else
		{
			if (landUnit == null)
			{
				if (tileType == NavNode.TileType.normal ||
			    tileType == NavNode.TileType.no_harvest )
				{
					if ( unit.type == Game.UnitType.Building && tileType == TileType.no_harvest )
					{
						return false;
					}

					if (unit.type == Game.UnitType.Mech)
					{
						return true;
					}

					if (airUnit == null)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// With isEngy, only an empty normal tile qualifies. Otherwise, normal, no_harvest and air
	/// tiles qualify when no base or harvest building stands on them, an air tile has no air unit,
	/// and at least one of the two slots is empty.
	/// </summary>
	public bool CanBuildOn(bool isEngy)
	{
		if ( isEngy )
		{
			if ( tileType == NavNode.TileType.normal && airUnit == null && landUnit == null )
			{
				return true;
			}
		}
		else
		{
			if ( tileType == NavNode.TileType.normal ||
				tileType == NavNode.TileType.no_harvest ||
				tileType == NavNode.TileType.air)
			{
                if ( landUnit != null )
                {
                    if ( landUnit.kind == Game.UnitKind.Building_Base || landUnit.kind == Game.UnitKind.Building_Harvest )
                    {
                        return false;
                    }
                }

                if ( tileType == NavNode.TileType.air )
                {
                    if ( airUnit != null )
                    {
                        return false;
                    }
                }

				if ( landUnit == null || airUnit == null )
				{
					return true;
				}
			}
		}

		return false;
	}

	public NavNode GetOpenNeighbour( Unit unit )
	{
		foreach (var node in nodeLinks)
		{
			if (node != null && node.CanBuildUnitOn( unit ))
			{
				return node;
			}
		}

		return null;
	}

	/// <summary>
	/// Only acts on visible tiles; when the mouse leaves, it stops the animation and resets the
	/// material alpha to 1.
	/// </summary>
	public void OnHover( bool mouseOver )
	{
		if (ren.enabled)
		{
			if (mouseOver)
			{
				ani.Play( "tile_ani" );
			}
			else
			{
				ani.Stop();
				var c = renderer.material.color;
				c.a = 1;
				renderer.material.color = c;
			}
		}
	}

	public void Hide()
	{
		ren.enabled = false;
	}

	public void Show( Material mat )
	{
		ren.enabled = true;
		OnHover( false );
		ren.material = mat;
	}

	public bool IsNeighbour( NavNode targetNode )
	{
		foreach (var node in nodeLinks)
		{
			if (node != null && node == targetNode)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True when targetNode lies within depth links: depth 1 means a direct neighbour, and depth 0
	/// always gives false.
	/// </summary>
	public bool IsInRange( NavNode targetNode, int depth )
	{
		depth--;
		if (depth < 0)
		{
			return false;
		}

		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				if (node == targetNode)
				{
					return true;
				}
				else if ( node.IsInRange( targetNode, depth ) )
				{
					return true;
				}
			}
		}


		return false;
	}

	/// <summary>
	/// Toggles the "collision" collider under wallArt for every node within depth links, not
	/// including this one.
	/// </summary>
	public void TurnOWallColliders( int depth, bool on )
	{
		depth--;
		if (depth < 0)
		{
			return;
		}

		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
                if ( node.wallArt != null )
                {
                    node.wallArt.FindChild("collision").GetComponent<Collider>().enabled = on;
                }
				node.TurnOWallColliders( depth, on );
			}
		}
	}

	/// <summary>
	/// Expansion continues only through tiles that are shown. Unlike CalcPath, a flyer here is also
	/// stopped by any land unit that is not a Mech.
	/// </summary>
	public void ShowValidNeighbours( Material mat, int depth, bool isFlyer )
	{
		depth--;
		if (depth < 0)
		{
			return;
		}

		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				bool show = true;
				if ( isFlyer )
				{
					if ( node.airUnit != null ) show = false;
					if ( node.tileType == NavNode.TileType.wall ) show = false;
					if ( node.landUnit != null && node.landUnit.type != Game.UnitType.Mech ) show = false;
				}
				else
				{
					if ( node.landUnit != null ) show = false;

					if ( node.tileType != NavNode.TileType.normal &&
					   node.tileType != NavNode.TileType.no_harvest )
					{
						show = false;
					}
				}



				if(show)
				{
					node.Show( mat );
					if ( depth > 0 )
					{
						node.ShowValidNeighbours( mat, depth, isFlyer );
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts normal full-HP tiles within depth links whose DepthTouched is still 0, marking each
	/// one so it is counted once; marks left from an earlier pass hide tiles from the count.
	/// </summary>
	public int CountHarvestNeighbours( int depth )
	{
		int total = 0;
		foreach (var node in nodeLinks)
		{
			if (node != null && node.tileType == TileType.normal && node.HP == 4 )
			{
				if (node.DepthTouched > 0)
				{
					continue;
				}

				node.DepthTouched = depth;
				total++;
			}
		}

		depth--;
		if (depth > 0)
		{
			foreach (var node in nodeLinks)
			{
				if (node != null )
				{
					total += node.CountHarvestNeighbours( depth );
				}
			}
		}

		return total;
	}

	/// <summary>
	/// Recursion passes through every linked tile, including ones that are not shown.
	/// </summary>
	public void ShowHarvestNeighbours( Material mat, int depth )
	{
		depth--;
		if ( depth < 0 )
		{
			return;
		}

		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				if ( node.tileType == TileType.normal && node.HP == 4 )
				{
					node.Show( mat );
				}

				if ( depth > 0 )
				{
					node.ShowHarvestNeighbours( mat, depth );
				}
			}
		}
	}

	/// <summary>
	/// mats[1] marks buildable links and mats[2] the rest, so mats needs at least three entries.
	/// </summary>
	public void ShowBuildNeighbours( Material[] mats, bool isEngy )
	{
		foreach (var node in nodeLinks)
		{
			if (node != null)
			{
				if (node.CanBuildOn(isEngy))
				{
					node.Show( mats[1] );
				}
				else
				{
					node.Show( mats[2] );
				}
			}
		}
	}

	public bool CanHarvest()
	{
		return tileArt != null && HP >= 4 && tileType == TileType.normal;
	}

	/// <summary>
	/// Harvesting takes a full tile to HP 3; after that, MapData.UpdateTilesDecay lowers it by one
	/// point per call until it becomes air.
	/// </summary>
	public bool HarvestTheTile()
	{
		if ( tileArt != null && HP >= 4 && tileType == TileType.normal )
		{
			HP = 3;
			UpdateTileArt();
			return true;
		}

		return false;
	}

	/// <summary>
	/// HP below 1 turns the tile to air and removes its land unit without an explosion.
	/// </summary>
	public void InitHP( byte hp )
	{		
		HP = hp;
		UpdateTileArt();

		if ( HP < 1 )
		{
			tileType = TileType.air;
			if (landUnit != null)
			{
				landUnit.owner.DestroyUnit( landUnit, false );
			}

			landUnit = null;
		}
	}

	public void UpdateTileArt()
	{
		if ( tileArt == null )
		{
			return;
		}

		// Child 4 of tileArt is the no_harvest art, and children 0 to 3 show the HP stages.
		if ( tileType == NavNode.TileType.no_harvest )
		{
			tileArt.GetChild(4).gameObject.SetActiveRecursively( true );
			for ( int i = 0; i < 4; ++i )
			{
				tileArt.GetChild(i).gameObject.SetActiveRecursively( false );
			}
		}
		else
		{
			for ( int i = 0; i < 4; ++i )
			{
				// The active child index is 4 - HP: HP 4 shows child 0 and HP 1 shows child 3,
				// while HP 0 shows none of them and this object's own first child appears instead.
				tileArt.GetChild(i).gameObject.SetActiveRecursively( ( 4-HP == i ) );
			}
			tileArt.GetChild(4).gameObject.SetActiveRecursively( false );

			transform.GetChild(0).gameObject.SetActiveRecursively( HP == 0 || tileType == NavNode.TileType.air );
		}
	}

	/// <summary>
	/// Setting no_harvest applies only to normal tiles and resets HP to 4; clearing it leaves the
	/// tile unchanged while a building stands on an adjacent tile. checkNeighbours reaches direct
	/// links only, and they are called with false.
	/// </summary>
	public void SetNoHarvest( bool noHarvest, bool checkNeighbours )
	{
		if (noHarvest)
		{
			if (tileType == TileType.normal)
			{
				HP = 4;
				tileType = TileType.no_harvest;
				for ( int i = 0; i < 5; ++i )
				{
					tileArt.GetChild(i).gameObject.SetActiveRecursively( i == 4 );
				}
			}
		}
		else
		{
			if (tileType == TileType.no_harvest)
			{
                if ( !HasBuildingNeighbour() )
                {
                    tileType = TileType.normal;
				    UpdateTileArt();
                }
			}
		}

		if ( checkNeighbours )
        {
            foreach (var node in nodeLinks)
            {
                if (node != null)
                {
                    node.SetNoHarvest( noHarvest, false );
                }
            }
		}
	}

    bool HasBuildingNeighbour()
    {
        foreach (var node in nodeLinks)
        {
            if (node != null && node.landUnit != null && node.landUnit.type == Game.UnitType.Building)
            {
                return true;
            }
        }

        return false;
    }

	/// <summary>
	/// Only a normal, full-HP tile with art and a different edon value changes. The effect is
	/// parented to tileArt's child 0, the full-HP art, so it is deactivated along with that art
	/// once the tile loses HP.
	/// </summary>
	public void MakeSpecial_ExtraEdon( int new_edon_value, GameObject fx )
	{
		if (tileType == TileType.normal && HP == 4 && tileArt != null && edon_value != new_edon_value)
		{
			edon_value = new_edon_value;
			HarvesterInfluence = -1;

			GameObject go = (GameObject) GameObject.Instantiate( fx, transform.position + new Vector3(0, 0.4f, 0), Quaternion.identity );
			
			Vector3 rot = go.transform.rotation.eulerAngles;
			rot.y = Random.Range(0,360);
			go.transform.rotation = Quaternion.Euler(rot);

			go.transform.parent = tileArt.GetChild(0);
		}
	}

	/// <summary>
	/// F is G plus the heuristic H, as used by NavMesh.CalcPath.
	/// </summary>
	public void SetPathParent( NavNode parent, int g, int h )
	{
		pathParent = parent;
		pathG = g;
		pathF = g + h;
	}

	public NavNode PathParent
	{
		get { return pathParent; }
	}

	public int PathF
	{
		get { return pathF; }
	}

	public int PathG
	{
		get { return pathG; }
	}
}
