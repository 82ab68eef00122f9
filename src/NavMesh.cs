/*
 * Collects the NavNode components of this object's children at Start and offers lookup by ident,
 * hiding of all tile highlights, and A* path search over each node's nodeLinks. The search keeps
 * its working data (parent, G and F) on the nodes themselves, so each search overwrites the
 * previous one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NavMesh : MonoBehaviour
{
	List<NavNode> nodes = new List<NavNode>();
	public List<NavNode> Nodes { get { return nodes; } }

	void Start()
	{
		for ( int i = 0; i < transform.childCount; ++i )
		{
            NavNode node = (NavNode)transform.GetChild(i).GetComponent(typeof(NavNode));
			nodes.Add( node );
		}
	}

	public NavNode FindNode( string ident )
	{
		foreach (var node in nodes)
		{
			if (node.Ident == ident)
			{
				return node;
			}
		}

		return null;
	}

	/// <summary>
	/// Hides every tile's highlight after activation so that none shows when the mesh appears.
	/// </summary>
	public void SetAsActive( bool active )
	{
		gameObject.SetActiveRecursively( active );
		if (active)
		{
			HideAll();
		}
	}

	public void HideAll()
	{
		foreach (var node in nodes)
		{
			node.Hide();
		}
	}

    public NavNode[] CalcPath(NavNode from, NavNode to, bool isFlyer)
    {
        return CalcPath(from, to, isFlyer, false);
    }

	public NavNode[] CalcPath( NavNode from, NavNode to, bool isFlyer, bool ignoreThingInWayAtEndNode )
	{
		if (from == null || to == null)
			return null;

		// Clears parents left by an earlier search; without this, path reconstruction could follow
		// stale links.
		foreach (var node in nodes)
		{
			node.SetPathParent( null, 0, 0 );
		}

		int gMod = 300;

		NavNode current = from;
		ArrayList open = new ArrayList();
		ArrayList closed = new ArrayList();

		open.Add( current );

		// The open node with the lowest F is found by a linear scan; on ties, the earliest one in
		// the list wins.
		while (open.Count > 0)
		{
			current = null;
			foreach (NavNode node in open)
			{
				if (current == null)
				{
					current = node;
				}
				else if (node.PathF < current.PathF)
				{
					current = node;
				}
			}

			closed.Add( current );
			open.Remove( current );

			if (current == to)
			{
				break;
			}

			for ( int i = 0; i < current.nodeLinks.Length; ++i )
			{
				if (current.nodeLinks[i] == null)
				{
					continue;
				}

				// When ignoreThingInWayAtEndNode is set, passability is not checked for the
				// target, so a path may end on an occupied tile. Flyers are stopped by air units,
				// walls and buildings; ground units are stopped by any land unit and by any tile
				// other than normal or no_harvest.
				if ( !ignoreThingInWayAtEndNode || current.nodeLinks[i] != to )
				{
					if ( isFlyer )
					{
						if ( current.nodeLinks[i].airUnit != null ) continue;
						if ( current.nodeLinks[i].tileType == NavNode.TileType.wall ) continue;
						if ( current.nodeLinks[i].landUnit != null && current.nodeLinks[i].landUnit.type == Game.UnitType.Building ) continue;
					}
					else
					{
						if ( current.nodeLinks[i].landUnit != null ) continue;

						if ( current.nodeLinks[i].tileType != NavNode.TileType.normal &&
						   current.nodeLinks[i].tileType != NavNode.TileType.no_harvest )
						{
							continue;
						}
					}
                }

				if (closed.Contains( current.nodeLinks[i] ))
				{
					continue;
				}

				if (open.Contains( current.nodeLinks[i] ))
				{
					// Each step costs 300 as G, and H is the truncated distance to the target. For
					// example, a link reached from a node with G 600 that lies 5 units from the
					// target gets G 900 and F 905.
					int newg = current.PathG + gMod;
					if (newg < current.nodeLinks[i].PathG)
					{
						current.nodeLinks[i].SetPathParent( current, newg, Mathf.Abs( (int) Vector3.Distance( current.nodeLinks[i].transform.position, to.transform.position ) ) );
					}
				}
				else
				{
					current.nodeLinks[i].SetPathParent( current, current.PathG + gMod, Mathf.Abs( (int) Vector3.Distance( current.nodeLinks[i].transform.position, to.transform.position ) ) );
					open.Add( current.nodeLinks[i] );
				}
			}
		}

		// Walking parents back from the target leaves out the start node, whose parent is null; an
		// unreachable target, or from equal to to, yields null.
		ArrayList pathArray = new ArrayList();
		current = to;
		while (current.PathParent != null)
		{
			pathArray.Add( current );
			current = current.PathParent;
		}

		if (pathArray.Count > 0)
		{
			pathArray.Reverse();
			return (NavNode[])pathArray.ToArray( typeof( NavNode ) );
		}

		return null;
	}
}
