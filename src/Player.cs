/*
 * Keeps one side's units, its edon count and its main base, and is where units are created and
 * removed. SpawnUnit resolves the target tile, then instantiates, initialises and records the
 * unit; buildings also flag their tile as no_harvest, which DestroyUnit reverts. Update is empty
 * so that subclasses can override it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Player
{
    public bool isPlayerOne;
    public bool isBlue;    
	public string id;
    public string name;
	public Unit mainBase;

	protected GameController game;

	public int edon = 5;

	public List<Unit> units { get; protected set; }

    public Player( bool is_player_one, bool is_blue, string id, string name, GameController game )
	{
		units = new List<Unit>();
        isPlayerOne = is_player_one;
        isBlue = is_blue;        
        this.id = id;
        this.name = name;
		this.game = game;
	}

	public virtual void Update() { }

	public bool HasHarvesters
	{
		get
		{
			foreach (var unit in units)
			{
				if (unit.kind == Game.UnitKind.Building_Harvest)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool HasCombatUnits
	{
		get
		{
			foreach (var unit in units)
			{
				if (unit.type == Game.UnitType.Flyer || unit.type == Game.UnitType.Mech)
				{
					return true;
				}
			}

			return false;
		}
	}

	public Unit SpawnUnit( GameObject fab, int ident, int hp, int moves, int attacked, string tile, NavNode node, bool playPlacementSound )
	{
		// For flyers, a tile found by ident must not already have an air unit; a node passed in
		// directly is not checked.
		if (fab.GetComponent<Unit>().type == Game.UnitType.Flyer )
		{
			if ( node == null )
			{
				node = game.mapData.navMesh.FindNode( tile );
				if ( node != null && node.airUnit != null )
				{
					Debug.LogError( "There where an air unit (" + node.airUnit.ident + ") on tile: " + tile + " in flyMesh. [" + ident + "][" + fab.name + "]" );
					return null;
				}
			}

			if ( node == null )
			{
				Debug.LogError( "Node should not still be null, was looking for: " + tile + " in flyMesh. [" + ident + "][" + fab.name + "]" );
				return null;
			}
		}

		if ( node == null )
		{
			// A tile string starting with '*' lets a non-flyer spawn with no node, at the world
			// origin.
			if ( tile[0] != '*' )
			{
				node = game.mapData.navMesh.FindNode( tile );
			}

			if ( node == null && tile[0] != '*' )
			{
				Debug.LogError( "Node should not still be null, was looking for: " + tile + ". [" + ident + "][" + fab.name + "]" );
				return null;
			}
		}

        Vector3 pos = Vector3.zero;

        if (node != null)
        {
            pos = node.transform.position;
        }


        
		GameObject go = (GameObject)GameObject.Instantiate( fab, pos, Quaternion.identity );
		// The Euler angles are a random angle times the instance's up vector, so an upright prefab
		// with up (0,1,0) gets a random yaw.
		go.transform.rotation = Quaternion.Euler(Random.Range(0f, 360f) * go.transform.up);
		Unit unit = go.GetComponent<Unit>();
		unit.Init( this, node, ident, hp, moves, attacked, playPlacementSound );		
		units.Add( unit );

		if (unit.type == Game.UnitType.Building)
		{
			node.SetNoHarvest( true, false );
			if (unit.kind == Game.UnitKind.Building_Base)
			{
				mainBase = unit;
			}
		}

		return unit;
	}

	public void DestroyUnit( Unit unit, bool explode  )
	{
		if ( explode )
		{
			// The explosion spawns one unit above the unit's transform.
			Vector3 pos = unit._tr.position + new Vector3( 0, 1, 0 );
			GameObject.Instantiate( game.explosionFab, pos, Quaternion.identity );
		}

		if (mainBase == unit)
		{
			mainBase = null;
		}

		units.Remove( unit );
		if (unit.type == Game.UnitType.Building)
		{
			unit.node.SetNoHarvest( false, false );
		}
		unit.UnlinkNode();
				
        // A destroyed Unity object tests false, so an already destroyed unit is skipped; any
        // exception here is swallowed, and the object is removed 0.1 s later.
        try 
        {                    
            if( unit.gameObject)
            {
				GameObject.Destroy( unit.gameObject, 0.1f );
            }
        }
        catch {}
	}

	/// <summary>
	/// Also matches a unit carried by one of this player's units; the first match wins.
	/// </summary>
	public Unit FindUnit( int ident )
	{
		foreach (var unit in units)
		{
			if (unit.ident == ident)
			{
				return unit;
			}
			else if ( unit.carryUnit != null && unit.carryUnit.ident == ident )
			{
				return unit.carryUnit;
			}
		}

		return null;
	}

	public void ResetUnits()
	{
		foreach (var unit in units)
		{
			unit.Reset();
		}
	}
}
