using UnityEngine;
using Battlemass.Common;

/// <summary>
/// A unit on the board: its prefab data, its state in the match, and its actions (move, attack,
/// harvest, load and unload), each of which reports through the callback when it is done.
/// </summary>
public class Unit : MonoBehaviour
{
	public enum UnitEvent
	{
		moved,
		attacked,
		harvested,
		loaded,
		unloaded
	}

	public delegate void UnitEventDelegate( Unit unit, UnitEvent e );

	// prefab data
	public int id;
	public Game.UnitKind kind;
	public string unitName;
	public string descr;
	public int moves;
	public int range;
	public int damage;
	public int capacity;
	public Vector3 loadOffset;
	public LayerMask layerWalls;

	public WeaponFX weaponFX;
	public Transform[] mountPoints;
	public GameObject harvestFxFab;
	public HPCounters hpCounters;
	public UnitGlow unitGlow;
	public AudioSource sndPlace;

	public int cost { get { return Data.EdonCost[id]; } }
	public int startHp { get { return Data.StartHP[id]; } }

	// A unit whose LandUnit entry is false flies; the base and the harvester are buildings.
	public Game.UnitType type
	{
		get
		{
			if (!Data.LandUnit[id]) return Game.UnitType.Flyer;
			if (kind == Game.UnitKind.Building_Base || kind == Game.UnitKind.Building_Harvest) return Game.UnitType.Building;
			return Game.UnitType.Mech;
		}
	}

	// state
	[HideInInspector]
	public Player owner;
	[HideInInspector]
	public NavNode node;
	[HideInInspector]
	public int ident;
	[HideInInspector]
	public int currHp;
	[HideInInspector]
	public int currMoves;
	[HideInInspector]
	public bool didAttack;
	[HideInInspector]
	public Unit carryUnit;
	[HideInInspector]
	public Unit carrier;
	[HideInInspector]
	public int carrier_helper;

	public bool Touched { get; set; }
	public Transform _tr { get; private set; }

	Transform hitTr;
	Unit attackTarget;
	UnitEventDelegate onEvent;

	public Vector3 HitPosition { get { return hitTr.position; } }

	void Awake()
	{
		_tr = transform;
		hitTr = _tr.FindChild( "collider" );
	}

	/// <summary>
	/// hp and moves of -1 mean full; attacked above 0 means the unit already attacked this turn.
	/// </summary>
	public void Init( Player owner, NavNode node, int ident, int hp, int moves, int attacked, bool playPlacementSound )
	{
		this.owner = owner;
		this.ident = ident;
		currHp = hp < 0 ? startHp : hp;
		currMoves = moves < 0 ? this.moves : moves;
		didAttack = attacked > 0;

		if (node != null)
		{
			LinkNode( node );
		}

		if (weaponFX != null)
		{
			weaponFX.Init( mountPoints, OnFXDone );
		}

		ShowHP( true );

		if (playPlacementSound && sndPlace != null)
		{
			sndPlace.Play();
		}
	}

	public void Reset()
	{
		currMoves = moves;
		didAttack = false;
	}

	void LinkNode( NavNode n )
	{
		node = n;
		if (type == Game.UnitType.Flyer)
		{
			n.airUnit = this;
		}
		else
		{
			n.landUnit = this;
		}
	}

	public void UnlinkNode()
	{
		if (node != null)
		{
			if (node.landUnit == this) node.landUnit = null;
			if (node.airUnit == this) node.airUnit = null;
			node = null;
		}

		if (carrier != null)
		{
			carrier.carryUnit = null;
			carrier = null;
		}
	}

	void ShowHP( bool setup )
	{
		if (hpCounters != null)
		{
			if (setup) hpCounters.Setup( owner.isBlue, currHp );
			else hpCounters.SetTickCount( currHp );
		}

		if (unitGlow != null)
		{
			if (setup) unitGlow.Setup( owner.isBlue, currHp );
			else unitGlow.SetTickCount( currHp );
		}
	}

	/// <summary>
	/// Returns the number of tiles walked, or 0 when the tile cannot be reached with the moves
	/// left.
	/// </summary>
	public byte MoveTo( NavMesh navMesh, NavNode to, UnitEventDelegate onDone )
	{
		if (node == null || currMoves < 1)
		{
			return 0;
		}

		NavNode[] path = navMesh.CalcPath( node, to, type == Game.UnitType.Flyer );
		if (path == null || path.Length > currMoves)
		{
			return 0;
		}

		currMoves -= path.Length;
		UnlinkNode();
		LinkNode( to );

		Vector3[] points = new Vector3[path.Length];
		for (int i = 0; i < path.Length; ++i)
		{
			points[i] = path[i].transform.position;
		}

		onEvent = onDone;
		iTween.MoveTo( gameObject, iTween.Hash( "path", points, "time", 0.4f * path.Length, "easetype", "linear", "orienttopath", true,
		                                       "oncomplete", "OnMoveDone", "oncompletetarget", gameObject ) );
		return (byte)path.Length;
	}

	void OnMoveDone()
	{
		Report( this, UnitEvent.moved );
	}

	void Report( Unit unit, UnitEvent e )
	{
		UnitEventDelegate cb = onEvent;
		onEvent = null;
		if (cb != null)
		{
			cb( unit, e );
		}
	}

	/// <summary>
	/// The target must be an enemy within range, and no wall may stand between the two.
	/// </summary>
	public bool CanAttack( Unit target )
	{
		if (target == null || target.owner == owner || damage < 1 || node == null || target.node == null)
		{
			return false;
		}

		if (!node.IsInRange( target.node, range ))
		{
			return false;
		}

		node.TurnOWallColliders( range, true );
		RaycastHit hit;
		bool blocked = Physics.Linecast( HitPosition, target.HitPosition, out hit, layerWalls.value );
		node.TurnOWallColliders( range, false );

		return !blocked;
	}

	public bool Attack( Unit target, UnitEventDelegate onDone )
	{
		if (didAttack || !CanAttack( target ))
		{
			return false;
		}

		didAttack = true;
		attackTarget = target;
		onEvent = onDone;

		Vector3 p = target._tr.position;
		p.y = _tr.position.y;
		_tr.LookAt( p );

		if (weaponFX != null)
		{
			weaponFX.Play( target );
		}
		else
		{
			OnFXDone();
		}

		return true;
	}

	// The damage lands once the weapon effect is over.
	void OnFXDone()
	{
		Unit target = attackTarget;
		attackTarget = null;
		if (target != null)
		{
			target.currHp -= damage;
			if (target.currHp <= 0)
			{
				target.currHp = 0;
				if (target.carryUnit != null)
				{
					target.owner.DestroyUnit( target.carryUnit, false );
				}
				target.owner.DestroyUnit( target, true );
			}
			else
			{
				target.ShowHP( false );
			}
		}

		Report( this, UnitEvent.attacked );
	}

	/// <summary>
	/// The tile itself is harvested by the caller; this marks the unit as done and plays the
	/// effect at pos.
	/// </summary>
	public void Harvest( UnitEventDelegate onDone, Vector3 pos )
	{
		didAttack = true;
		onEvent = onDone;

		if (harvestFxFab != null)
		{
			Instantiate( harvestFxFab, pos, Quaternion.identity );
		}

		Invoke( "OnHarvestDone", 1f );
	}

	void OnHarvestDone()
	{
		Report( this, UnitEvent.harvested );
	}

	/// <summary>
	/// One land unit of the same owner, on this unit's own tile, can go aboard.
	/// </summary>
	public bool CanCarry( Unit unit )
	{
		return unit != null && unit != this && capacity > 0 && carryUnit == null && unit.owner == owner
			&& unit.type == Game.UnitType.Mech && unit.carrier == null && node != null && unit.node == node;
	}

	public void EnterCarrier( Unit theCarrier, UnitEventDelegate onDone )
	{
		UnlinkNode();
		carrier = theCarrier;
		theCarrier.carryUnit = this;
		hitTr.collider.enabled = false;

		onEvent = onDone;
		iTween.MoveTo( gameObject, iTween.Hash( "position", theCarrier._tr.position + theCarrier.loadOffset, "time", 0.5f, "easetype", "linear",
		                                       "oncomplete", "OnEnteredCarrier", "oncompletetarget", gameObject ) );
	}

	void OnEnteredCarrier()
	{
		_tr.parent = carrier._tr;
		Report( carrier, UnitEvent.loaded );
	}

	public void StartAsCarried( Unit theCarrier )
	{
		carrier = theCarrier;
		theCarrier.carryUnit = this;
		hitTr.collider.enabled = false;
		_tr.position = theCarrier._tr.position + theCarrier.loadOffset;
		_tr.parent = theCarrier._tr;
	}

	public bool ExitCarrier( NavNode to, UnitEventDelegate onDone )
	{
		if (carrier == null || to == null || to.landUnit != null)
		{
			return false;
		}

		_tr.parent = null;
		UnlinkNode();
		LinkNode( to );
		hitTr.collider.enabled = true;

		onEvent = onDone;
		iTween.MoveTo( gameObject, iTween.Hash( "position", to.transform.position, "time", 0.5f, "easetype", "linear",
		                                       "oncomplete", "OnExitedCarrier", "oncompletetarget", gameObject ) );
		return true;
	}

	void OnExitedCarrier()
	{
		Report( this, UnitEvent.unloaded );
	}
}
