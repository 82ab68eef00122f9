using UnityEngine;
using System.Collections.Generic;
using Battlemass.Common;

/// <summary>
/// The computer opponent. It plays each phase of its turn through the same rules as a player's
/// clicks, one action at a time: the next starts only when the unit's callback has come.
/// </summary>
public class PlayerAI : Player
{
	bool busy;
	float wait;
	int turn = -1;
	Phase phase;
	List<Unit> moved = new List<Unit>();

	public PlayerAI(bool is_player_one, bool is_blue, string id, string name, GameController game)
		: base(is_player_one, is_blue, id, name, game)
	{
	}

	Player Enemy
	{
		get { return game.player[0] == this ? game.player[1] : game.player[0]; }
	}

	public override void Update()
	{
		if (busy)
		{
			return;
		}

		if (turn != game.turnNumber || phase != game.phase)
		{
			turn = game.turnNumber;
			phase = game.phase;
			moved.Clear();
			UpdateInfluences();
			// long enough for the phase text to be read
			wait = 0.5f;
		}

		wait -= Time.deltaTime;
		if (wait > 0)
		{
			return;
		}
		wait = 0.3f;

		bool acted = false;
		if (phase == Phase.Combat)
		{
			acted = Combat();
		}
		else if (phase == Phase.Harvest)
		{
			acted = Harvest();
		}
		else if (phase == Phase.Build)
		{
			acted = Build();
		}

		if (!acted)
		{
			game.NextPhase();
		}
	}

	void OnDone(Unit unit, Unit.UnitEvent e)
	{
		busy = false;
		if (e == Unit.UnitEvent.attacked && Enemy.mainBase == null)
		{
			game.GameOwer(isPlayerOne ? 1 : 2);
		}
	}

	void Act(Unit unit)
	{
		busy = true;
		game.cm.Follow(unit.transform);
	}

	/// <summary>
	/// Each unit attacks what it can (the enemy base first, else the weakest), else moves once and
	/// then attacks if it now can.
	/// </summary>
	bool Combat()
	{
		foreach (Unit unit in units)
		{
			if (unit.type == Game.UnitType.Building || unit.node == null || unit.didAttack)
			{
				continue;
			}

			Unit target = Target(unit);
			if (target != null)
			{
				Act(unit);
				unit.Attack(target, OnDone);
				return true;
			}

			if (!moved.Contains(unit))
			{
				moved.Add(unit);
				if (unit.currMoves > 0 && Approach(unit))
				{
					return true;
				}
			}
		}

		return false;
	}

	Unit Target(Unit unit)
	{
		Player enemy = Enemy;
		if (unit.CanAttack(enemy.mainBase))
		{
			return enemy.mainBase;
		}

		Unit best = null;
		foreach (Unit other in enemy.units)
		{
			if ((best == null || other.currHp < best.currHp) && unit.CanAttack(other))
			{
				best = other;
			}
		}

		return best;
	}

	/// <summary>
	/// An engineer goes to the best harvester site it can reach. Others walk the shortest path to
	/// the nearest enemy as far as their moves go, stopping once it is in range.
	/// </summary>
	bool Approach(Unit unit)
	{
		List<NavNode> tiles = unit.node.GetListOfNeighbours(unit.currMoves);
		if (unit.kind == Game.UnitKind.Engineer)
		{
			int here = Site(unit.node);
			tiles.RemoveAll(node => Site(node) <= here);
			tiles.Sort((a, b) => Site(b).CompareTo(Site(a)));
			return MoveToFirst(unit, tiles);
		}

		NavNode[] path = null;
		NavNode near = null;
		foreach (Unit other in Enemy.units)
		{
			if (other.node != null)
			{
				NavNode[] p = game.mapData.navMesh.CalcPath(unit.node, other.node, unit.type == Game.UnitType.Flyer, true);
				if (p != null && (path == null || p.Length < path.Length))
				{
					path = p;
				}

				if (near == null || Distance(unit.node, other.node) < Distance(unit.node, near))
				{
					near = other.node;
				}
			}
		}

		if (path != null)
		{
			tiles.Clear();
			NavNode end = path[path.Length - 1];
			for (int i = 0; i < path.Length - 1 && i < unit.currMoves; ++i)
			{
				tiles.Insert(0, path[i]);
				if (Free(unit, path[i]) && path[i].IsInRange(end, unit.range))
				{
					break;
				}
			}
		}
		else if (near != null)
		{
			// no way through (own units in it): the reachable tile nearest the nearest enemy
			float d = Distance(unit.node, near);
			tiles.RemoveAll(node => Distance(node, near) >= d);
			tiles.Sort((a, b) => Distance(a, near).CompareTo(Distance(b, near)));
		}

		return MoveToFirst(unit, tiles);
	}

	bool MoveToFirst(Unit unit, List<NavNode> tiles)
	{
		foreach (NavNode node in tiles)
		{
			if (Free(unit, node) && unit.MoveTo(game.mapData.navMesh, node, OnDone) > 0)
			{
				Act(unit);
				return true;
			}
		}

		return false;
	}

	float Distance(NavNode a, NavNode b)
	{
		return Vector3.Distance(a.transform.position, b.transform.position);
	}

	/// <summary>
	/// A land unit does not stop on a harvested tile, which sinks under it as it decays.
	/// </summary>
	bool Free(Unit unit, NavNode node)
	{
		return node.CanBuildUnitOn(unit) && (unit.type == Game.UnitType.Flyer || node.tileType != NavNode.TileType.normal || node.HP == 4);
	}

	/// <summary>
	/// Each harvester harvests the best full tile in its range.
	/// </summary>
	bool Harvest()
	{
		foreach (Unit unit in units)
		{
			if (unit.kind != Game.UnitKind.Building_Harvest || unit.didAttack || unit.node == null)
			{
				continue;
			}

			NavNode best = null;
			foreach (NavNode node in unit.node.GetListOfNeighbours(unit.range))
			{
				if (node.CanHarvest() && (best == null || Worth(node) > Worth(best)))
				{
					best = node;
				}
			}

			if (best != null && best.HarvestTheTile())
			{
				edon += best.edon_value;
				game.hud.UpdateEdonText();
				Act(unit);
				unit.Harvest(OnDone, best.transform.position + new Vector3(0, 0.3f, 0));
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// A special tile first; a tile by an own building last, as units are built there, and one under
	/// an own land unit, which would sink with it.
	/// </summary>
	int Worth(NavNode node)
	{
		int worth = node.edon_value * 4;
		if (node.landUnit != null && node.landUnit.owner == this)
		{
			worth--;
		}

		foreach (Unit unit in units)
		{
			if (unit.type == Game.UnitType.Building && unit.node != null && unit.node.IsNeighbour(node))
			{
				return worth - 2;
			}
		}

		return worth;
	}

	/// <summary>
	/// The engineer builds a harvester on its best free neighbour. Then, while edon lasts: an
	/// engineer when there is none, else the dearest combat unit, on a free tile by the base or a
	/// harvester.
	/// </summary>
	bool Build()
	{
		Unit engy = null;
		foreach (Unit unit in units)
		{
			if (unit.kind == Game.UnitKind.Engineer && unit.node != null)
			{
				engy = unit;
			}
		}

		if (engy != null)
		{
			NavNode site = null;
			foreach (NavNode node in engy.node.nodeLinks)
			{
				if (node != null && node.CanBuildOn(true) && (site == null || Site(node) > Site(site)))
				{
					site = node;
				}
			}

			if (site != null)
			{
				// the engineer is used up, as with the player's confirmation
				game.selectedUnit = engy;
				game.selectedNode = site;
				game.OnConfirmBuildHarvester(true);
				UpdateInfluences();
				return true;
			}
		}

		Unit pick = null;
		NavNode at = null;
		foreach (GameObject fab in isBlue ? game.unitFabs : game.unitFabsRed)
		{
			Unit unit = fab.GetComponent<Unit>();
			if (unit.cost > edon || (unit.kind != Game.UnitKind.Combat && (unit.kind != Game.UnitKind.Engineer || engy != null)))
			{
				continue;
			}

			if (pick != null && Rank(unit) <= Rank(pick))
			{
				continue;
			}

			// the demo has no Plasma Silo and no Anti-Air
			if (Game.Instance.IS_DEMO && (unit.id == 6 || unit.id == 8))
			{
				continue;
			}

			NavNode node = BuildTile(unit);
			if (node != null)
			{
				pick = unit;
				at = node;
			}
		}

		if (pick == null)
		{
			return false;
		}

		edon -= pick.cost;
		game.hud.UpdateEdonText();
		Unit made = game.SpawnUnit(this, (byte)pick.id, pick.gameObject, 0, -1, -1, 0, null, at, true);
		game.cm.Follow(made.transform);
		return true;
	}

	// an engineer before any combat unit, else the dearest
	int Rank(Unit unit)
	{
		return unit.kind == Game.UnitKind.Engineer ? 99 : unit.cost;
	}

	/// <summary>
	/// Of the free tiles by the base and the harvesters: for an engineer the best harvester site,
	/// else the one nearest the enemy base.
	/// </summary>
	NavNode BuildTile(Unit unit)
	{
		NavNode best = null;
		NavNode goal = Enemy.mainBase.node;
		foreach (Unit builder in units)
		{
			if (builder.type != Game.UnitType.Building || builder.node == null)
			{
				continue;
			}

			NavNode node = builder.node.GetOpenNeighbour(unit);
			if (node == null || !Free(unit, node))
			{
				continue;
			}

			if (best == null || (unit.kind == Game.UnitKind.Engineer ? Site(node) > Site(best)
				: Distance(node, goal) < Distance(best, goal)))
			{
				best = node;
			}
		}

		return best;
	}

	/// <summary>
	/// How good a harvester on this tile would be: the full tiles in its range, less the influence
	/// of the harvesters near it.
	/// </summary>
	int Site(NavNode node)
	{
		int reach = game.FindUnitFabByKind(isBlue, Game.UnitKind.Building_Harvest).GetComponent<Unit>().range;
		node.ResetDepthTouched(reach);
		return node.CountHarvestNeighbours(reach) - node.HarvesterInfluence;
	}

	void UpdateInfluences()
	{
		foreach (NavNode node in game.mapData.navMesh.Nodes)
		{
			node.ResetInfluences();
		}

		foreach (Player p in game.player)
		{
			foreach (Unit unit in p.units)
			{
				if (unit.kind == Game.UnitKind.Building_Harvest && unit.node != null)
				{
					unit.node.ResetDepthTouched(5);
					unit.node.UpdateHarvesterInfluence(5);
				}
			}
		}
	}
}
