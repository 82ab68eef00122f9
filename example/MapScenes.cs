// Placeholder scenes "map_main", the maps "001".."010" and "tutorial", built in code: the
// GameController with its unit prefabs, indicators and effects, the camera rig, and per map the
// "SCENE" with MapData and a hex grid "NavMesh" of NavNodes "navpoint<n>". No art. Objects are
// named after the fields that hold them (arrays as name0, name1, ...).
using System;
using Battlemass.Common;
using UnityEngine;
using static LobbyScene;

/// <summary>
/// BuildMapMain makes the shared GameController, unit prefabs, indicators and camera rig; BuildMap
/// and BuildTutorial each add one SCENE with its generated grid.
/// </summary>
public static class MapScenes
{
	/// <summary>
	/// Masks are formed as 1 &lt;&lt; layer, so tiles give 256, units 512 and walls 1024; Box puts
	/// each collider on one of these layers.
	/// </summary>
	public const int LayerTiles = 8, LayerUnits = 9, LayerWalls = 10;

	/// <summary>Tile spacing: neighbours in a row are 2 apart, rows sqrt(3) apart.</summary>
	public const float Spacing = 2f;

	/// <summary>
	/// The unit tables are indexed by unit id 1 to 9; entry 0 only fills the slot so UnitFab can
	/// read every table at [id].
	/// </summary>
	static readonly string[] names = { "", "Engineer", "Base City", "Harvester", "Ant", "Tank", "Plasma Silo", "Rocket Launcher", "Anti-Air", "Carrier" };
	static readonly string[] descrs = { "",
		"Builds a Harvester on a free tile next to it, and is used up doing so.",
		"Your main unit. When it is destroyed the match is lost.",
		"Harvests one tile in its range each turn. Units can be built around it.",
		"A cheap unit with many moves and high health, good for blocking.",
		"A solid ground unit with a medium range cannon.",
		"A slow artillery unit with a long range.",
		"Fires a salvo of rockets over a medium range.",
		"A flying unit that hunts with a swarm of missiles.",
		"A flying unit that carries one land unit over any tile." };
	static readonly Game.UnitKind[] kinds = { Game.UnitKind.Combat, Game.UnitKind.Engineer, Game.UnitKind.Building_Base, Game.UnitKind.Building_Harvest,
		Game.UnitKind.Combat, Game.UnitKind.Combat, Game.UnitKind.Combat, Game.UnitKind.Combat, Game.UnitKind.Combat, Game.UnitKind.Combat };
	static readonly int[] moves = { 0, 2, 0, 0, 4, 2, 1, 2, 3, 5 };
	static readonly int[] ranges = { 0, 1, 0, 2, 1, 2, 4, 3, 2, 1 };
	static readonly int[] damages = { 0, 1, 0, 0, 1, 2, 3, 2, 2, 1 };
	/// <summary>
	/// Ids 2 and 3 have no weapon, so UnitFab gives them no weaponFX; every other entry must name a
	/// WeaponFX subclass, since Weapon casts the added component to it.
	/// </summary>
	static readonly Type[] weapons = { null, typeof(WFX_TwinGuns), null, null, typeof(WFX_TwinLasers), typeof(WFX_Cannon),
		typeof(WFX_PlasmaGun), typeof(WFX_TwinMultiMissiles), typeof(WFX_TwinMultiCrazyMissiles), typeof(WFX_BeamWeapon) };

	/// <summary>
	/// Sets the local position and returns the same object so calls can be nested.
	/// </summary>
	static GameObject At(GameObject go, float x, float y, float z)
	{
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	/// <summary>
	/// Puts the object itself on the layer and adds a box collider, with center and size in local
	/// space.
	/// </summary>
	static BoxCollider Box(GameObject go, int layer, Vector3 center, Vector3 size)
	{
		go.layer = layer;
		BoxCollider c = go.AddComponent<BoxCollider>();
		c.center = center;
		c.size = size;
		return c;
	}

	/// <summary>An effect prefab that removes itself after a while.</summary>
	static GameObject Fx(string name, bool emitter)
	{
		// Each effect gets DestroyThisTimed with a destroyTime of 2; with emitter it also gets a
		// ParticleEmitter and StopEmitterTimed.
		return Engine.MakeAssets(() =>
		{
			GameObject go = new GameObject(name);
			go.AddComponent<DestroyThisTimed>().destroyTime = 2f;
			if (emitter)
			{
				go.AddComponent<ParticleEmitter>();
				go.AddComponent<StopEmitterTimed>();
			}
			return go;
		});
	}

	/// <summary>
	/// Holds the effects and glow materials made once in BuildMapMain and passed to every UnitFab,
	/// so all eighteen unit prefabs share the same objects and arrays.
	/// </summary>
	class Effects
	{
		public GameObject hit, hitRandom, missile, plasma, harvest;
		public Material[] blue = new Material[13], red = new Material[13];
	}

	public static void BuildMapMain()
	{
		GameObject go = Make("GameController", null);
		GameController game = go.AddComponent<GameController>();
		game.sndBeep = Make<AudioSource>("sndBeep", go.transform);
		game.layerTiles = 1 << LayerTiles;
		game.layerUnits = 1 << LayerUnits;

		Effects fx = new Effects();
		fx.hit = Fx("hitFxFab", true);
		// hitRandom has the same name as hit but no emitter, and adds a PositionRandomizer; in
		// Weapon only WFX_TwinGuns is given it.
		fx.hitRandom = Fx("hitFxFab", false);
		fx.hitRandom.AddComponent<PositionRandomizer>();
		fx.missile = Engine.MakeAssets(() => new GameObject("missileFab"));
		fx.plasma = Engine.MakeAssets(() => new GameObject("plasmaFxFab"));
		fx.harvest = Fx("harvestFxFab", true);
		// Thirteen materials per side; UnitFab hands the same two arrays to every building's
		// UnitGlow.
		for (int i = 0; i < 13; i++)
		{
			fx.blue[i] = new Material("blue_mats" + i);
			fx.red[i] = new Material("red_mats" + i);
		}

		// Nine prefabs per side: slot i holds unit id i+1 and is named after its slot, so id 1 is
		// unitFabs0 and unitFabsRed0.
		game.unitFabs = new GameObject[9];
		game.unitFabsRed = new GameObject[9];
		for (int i = 0; i < 9; i++)
		{
			game.unitFabs[i] = UnitFab(i + 1, true, fx);
			game.unitFabsRed[i] = UnitFab(i + 1, false, fx);
		}

		game.explosionFab = Fx("explosionFab", true);
		game.decayFxFab = Fx("decayFxFab", true);
		game.specialTileFx = new GameObject[6];
		for (int i = 0; i < 6; i++)
		{
			// The copy gives each lambda its own value; a lambda capturing i directly would share
			// the loop variable and see whatever value it holds when it runs.
			int n = i;
			game.specialTileFx[i] = Engine.MakeAssets(() =>
			{
				GameObject s = new GameObject("specialTileFx" + n);
				s.AddComponent<ParticleEmitter>();
				s.AddComponent<StopEmitterTimed>().delay = 10;
				return s;
			});
		}

		// The selectors, arrows and range markers are made directly in the scene, not through
		// Engine.MakeAssets.
		game.blue_selector = Make("blue_selector", null);
		game.red_selector = Make("red_selector", null);
		game.moveArrow = Make<IndicatorMoveArrow>("moveArrow", null);
		game.loadArrow = Make<IndicatorLoadArrow>("loadArrow", null);
		game.loadArrow.gameObject.AddComponent<Animation>();
		game.range = Make("range", null).transform;
		game.ranges = new GameObject[4];
		// The four range markers are children of range.
		for (int i = 0; i < 4; i++) game.ranges[i] = Make("ranges" + i, game.range);
		game.tileMats = new Material[] { new Material("tileMats0"), new Material("tileMats1"), new Material("tileMats2") };

		// The rig follows the selected unit; the camera orbits it, looking down at 70 degrees.
		Transform rig = Make<CameraMove>("CameraRig", null).transform;
		GameObject cam = Make("GameCamera", rig);
		// Tagging it MainCamera lets Camera.main return it too; ConsoleInput.Click prefers
		// game.mainCamera whenever a GameController exists.
		cam.tag = "MainCamera";
		game.mainCamera = cam.AddComponent<Camera>();
		cam.transform.rotation = Quaternion.Euler(70f, 0f, 0f);
		// The orbit starts 12 units from the rig, with 20 as its maxDistance.
		CameraOrbit orbit = cam.AddComponent<CameraOrbit>();
		orbit.pivot = rig;
		orbit.distance = 12f;
		orbit.maxDistance = 20f;
		Make<Light>("LIGHT", null);
	}

	static GameObject UnitFab(int id, bool blue, Effects fx)
	{
		return Engine.MakeAssets(() =>
		{
			GameObject go = new GameObject((blue ? "unitFabs" : "unitFabsRed") + (id - 1));
			Transform t = go.transform;
			Unit u = go.AddComponent<Unit>();
			u.id = id;
			u.kind = kinds[id];
			u.unitName = names[id];
			u.descr = descrs[id];
			u.moves = moves[id];
			u.range = ranges[id];
			u.damage = damages[id];
			// Only id 9 can carry, with room for one unit.
			u.capacity = id == 9 ? 1 : 0;
			u.loadOffset = new Vector3(0f, 1.2f, 0f);
			// The wall mask 1 << 10 matches the collision boxes that Node adds to wall tiles.
			u.layerWalls = 1 << LayerWalls;

			// Flyers hover high, so that a ray to a tile or land unit under one passes below it.
			bool flyer = !Data.LandUnit[id];
			// A flyer is an id whose Data.LandUnit entry is false; its box spans heights 1.5 to
			// 1.9, a land unit's 0 to 0.6, while a tile box spans only -0.1 to 0.1.
			float y = flyer ? 1.7f : 0.3f;
			At(Make("collider", t), 0f, y, 0f);
			Box(t.Find("collider").gameObject, LayerUnits, Vector3.zero, new Vector3(0.6f, flyer ? 0.4f : 0.6f, 0.6f));
			// Both mount points sit at the collider's height, 0.2 to either side and 0.3 forward.
			u.mountPoints = new Transform[] { At(Make("mountPoints0", t), -0.2f, y, 0.3f).transform, At(Make("mountPoints1", t), 0.2f, y, 0.3f).transform };
			u.sndPlace = Make<AudioSource>("sndPlace", t);

			// Base and harvest buildings get a glow with both material sets; every other kind gets
			// HP counters with five tick children instead.
			if (u.kind == Game.UnitKind.Building_Base || u.kind == Game.UnitKind.Building_Harvest)
			{
				u.unitGlow = Make<UnitGlow>("unitGlow", t);
				u.unitGlow.gameObject.AddComponent<Renderer>();
				u.unitGlow.blue_mats = fx.blue;
				u.unitGlow.red_mats = fx.red;
			}
			else
			{
				u.hpCounters = Make<HPCounters>("hpCounters", t);
				for (int i = 0; i < 5; i++) Make("tick" + i, u.hpCounters.transform);
			}

			if (u.kind == Game.UnitKind.Building_Harvest) u.harvestFxFab = fx.harvest;
			if (weapons[id] != null) u.weaponFX = Weapon(weapons[id], t, fx);
			return go;
		});
	}

	/// <summary>
	/// Adds the weapon type to a child named weaponFX and fills only the fields that type has; a
	/// type outside this chain is still added but left unset.
	/// </summary>
	static WeaponFX Weapon(Type type, Transform unit, Effects fx)
	{
		GameObject go = Make("weaponFX", unit);
		WeaponFX w = (WeaponFX)go.AddComponent(type);
		Transform t = go.transform;
		if (w is WFX_TwinGuns)
		{
			WFX_TwinGuns g = (WFX_TwinGuns)w;
			g.fx1 = Make<Animation>("fx1", t);
			g.fx2 = Make<Animation>("fx2", t);
			g.hitFxFab = fx.hitRandom;
			g.soundFx = Make<AudioSource>("soundFx", t);
		}
		else if (w is WFX_TwinLasers)
		{
			((WFX_TwinLasers)w).beam = Make("beam", t);
		}
		else if (w is WFX_Cannon)
		{
			((WFX_Cannon)w).fx = Make<Animation>("fx", t);
			((WFX_Cannon)w).hitFxFab = fx.hit;
		}
		else if (w is WFX_PlasmaGun)
		{
			WFX_PlasmaGun p = (WFX_PlasmaGun)w;
			p.fx = Make("fx", t);
			p.plasmaFxFab = fx.plasma;
			p.hitFxFab = fx.hit;
			// Only the plasma gun gets timing values here: a fireDelay of 0.3 and a plasmaSpeed of
			// 0.5.
			p.fireDelay = 0.3f;
			p.plasmaSpeed = 0.5f;
		}
		else if (w is WFX_TwinMultiMissiles)
		{
			WFX_TwinMultiMissiles m = (WFX_TwinMultiMissiles)w;
			m.missileFab = fx.missile;
			m.hitFxFab = new GameObject[] { fx.hit, fx.hit };
			m.soundFx = Make<AudioSource>("soundFx", t);
		}
		else if (w is WFX_TwinMultiCrazyMissiles)
		{
			WFX_TwinMultiCrazyMissiles m = (WFX_TwinMultiCrazyMissiles)w;
			m.missileFab = fx.missile;
			m.missileSpeed = 4f;
			m.hitFxFab = new GameObject[] { fx.hit, fx.hit };
			m.soundFx = Make<AudioSource>("soundFx", t);
		}
		else if (w is WFX_BeamWeapon)
		{
			WFX_BeamWeapon b = (WFX_BeamWeapon)w;
			b.beam = Make("beam", t);
			b.hitFxFab = fx.hit;
			b.soundFx = Make<AudioSource>("soundFx", t);
		}
		return w;
	}

	public static void BuildMap(int map)
	{
		// The map number picks the node count from Data.MAP_SIZES; the grid shape follows from
		// that count alone.
		Grid(Data.MAP_SIZES[map]);
	}

	/// <summary>
	/// The tutorial plays on map 1's grid; its nodes are picked around the blue base (navpoint82).
	/// </summary>
	public static void BuildTutorial()
	{
		// Node indices equal the navpoint numbers, so n[83] is navpoint83.
		NavNode[] n = Grid(Data.MAP_SIZES[1]);
		Tutorial tut = Make<Tutorial>("Tutorial", null);
		tut.arrow = Make("arrow", tut.transform).transform;
		tut.buildNodes = new NavNode[] { n[83], n[64], n[63] };
		tut.moveNodes = new NavNode[] { n[63], n[46] };
		tut.infoNodes = new NavNode[] { n[25], n[66] };
		tut.enemyNode = n[47];
		tut.specialNode = n[26];
	}

	/// <summary>
	/// count nodes in rows of w, every odd row shifted half a tile. The spawns lie a third in from
	/// either side about the middle row, with a short wall down the middle column between them;
	/// two air holes of two tiles lie at a third and two thirds across, at the near and far edge.
	/// </summary>
	static NavNode[] Grid(int count)
	{
		// Example, count 128: w = round(sqrt(256)) = 16, rows = 8, blue = 3*16 + 5 = 53 (row 3,
		// column 5), red = 4*16 + 15 - 5 = 74 (row 4, column 10). When count is not a multiple of
		// w, the extra nodes form a partial row after the last full one.
		int w = Mathf.RoundToInt(Mathf.Sqrt(count * 2f));
		int rows = count / w;
		int blue = (rows / 2 - 1) * w + w / 3;
		int red = rows / 2 * w + w - 1 - w / 3;

		GameObject scene = Make("SCENE", null);
		scene.AddComponent<MapData>();
		Make<Light>("sceneLight", scene.transform);
		Transform mesh = Make<NavMesh>("NavMesh", scene.transform).transform;
		Material mat = new Material("tile");

		NavNode[] nodes = new NavNode[count];
		for (int i = 0; i < count; i++)
		{
			int r = i / w, c = i % w;
			NavNode.TileType type = NavNode.TileType.normal;
			// For count 128 the wall is column 8, rows 2 to 5, and the air holes are nodes 5 and
			// 21 at the near edge and 106 and 122 at the far edge; spawns are checked first, so a
			// spawn never becomes wall or air.
			if (i == blue) type = NavNode.TileType.spawn_player1;
			else if (i == red) type = NavNode.TileType.spawn_player2;
			else if (c == w / 2 && r >= rows / 3 && r < rows - rows / 3) type = NavNode.TileType.wall;
			else if ((c == w / 3 && r < 2) || (c == w - 1 - w / 3 && r >= rows - 2)) type = NavNode.TileType.air;
			// Example: node 53, in row 3, lies at x = 5*2 + 1 = 11 and z = 3*2*0.866 ≈ 5.2.
			nodes[i] = Node(mesh, i, new Vector3(c * Spacing + (r % 2) * Spacing / 2f, 0f, r * Spacing * 0.866f), type, mat);
		}

		// odd rows are shifted right, so their diagonal neighbours are one column further right
		for (int i = 0; i < count; i++)
		{
			// For node 53 (odd row, s = 1) the six links are 52, 54, then 37 and 38 in the row
			// before and 69 and 70 in the row after; an even row uses columns c-1 and c for its
			// diagonals.
			int r = i / w, c = i % w, s = r % 2;
			int[,] d = { { -1, 0 }, { 1, 0 }, { s - 1, -1 }, { s, -1 }, { s - 1, 1 }, { s, 1 } };
			for (int k = 0; k < 6; k++)
			{
				int nc = c + d[k, 0], nr = r + d[k, 1], j = nr * w + nc;
				// Neighbours off the grid are skipped and their slots left unset; j < count bounds
				// the far side, including a partial last row.
				if (nc >= 0 && nc < w && nr >= 0 && j < count) nodes[i].nodeLinks[k] = nodes[j];
			}
		}

		// The decor stands at (-4, 0, -4), outside the grid, whose nodes all have x and z of 0 or
		// more.
		Decor(scene.transform, new Vector3(-4f, 0f, -4f));
		return nodes;
	}

	static NavNode Node(Transform mesh, int i, Vector3 pos, NavNode.TileType type, Material mat)
	{
		GameObject go = Make("navpoint" + i, mesh);
		// The tile box is 1.7 wide against a spacing of 2, so tiles don't touch; ConsoleInput's
		// edge click lands 0.4 * 1.7 = 0.68 from the centre, inside the half-width of 0.85.
		Box(go, LayerTiles, Vector3.zero, new Vector3(1.7f, 0.2f, 1.7f));
		NavNode n = go.AddComponent<NavNode>();
		n.tileType = type;
		n.ren = go.AddComponent<Renderer>();
		n.ren.sharedMaterial = mat;
		n.ani = go.AddComponent<Animation>();

		// child 0 is the hole shown for air and dead tiles
		Make("air", go.transform).active = type == NavNode.TileType.air;
		// A wall tile gets wallArt with a collision box on the wall layer, 3 tall and raised 1.5
		// so it spans 0 to 3, created disabled; an air tile gets neither wallArt nor tileArt.
		if (type == NavNode.TileType.wall)
		{
			n.wallArt = Make("wallArt", go.transform).transform;
			Box(Make("collision", n.wallArt), LayerWalls, new Vector3(0f, 1.5f, 0f), new Vector3(1.8f, 3f, 1.8f)).enabled = false;
		}
		else if (type != NavNode.TileType.air)
		{
			// children 0 to 3 show HP 4 to 1, child 4 the no_harvest art
			n.tileArt = Make("tileArt", go.transform).transform;
			// Only hp4 starts active, so a new tile shows full HP.
			foreach (string s in new[] { "hp4", "hp3", "hp2", "hp1", "no_harvest" }) Make(s, n.tileArt).active = s == "hp4";
		}
		go.transform.localPosition = pos;
		return n;
	}

	static void Decor(Transform scene, Vector3 at)
	{
		// Each decor object carries one behaviour; the ship follows the three-point path at speed
		// 10.
		At(Make("windmill", scene), at.x, 0f, at.z).AddComponent<RotateThis>();
		Renderer water = At(Make("water", scene), at.x, -1f, at.z).AddComponent<Renderer>();
		water.sharedMaterial = new Material("water");
		water.gameObject.AddComponent<UVScroller>();
		PositionRandomizer flies = At(Make("fireflies", scene), at.x, 1f, at.z).AddComponent<PositionRandomizer>();
		flies.min = new Vector3(-0.5f, 0f, -0.5f);
		flies.max = new Vector3(0.5f, 0.5f, 0.5f);
		Transform path = Make("path", scene).transform;
		// Path points step 2 in x and alternate in z, giving (-4, 2, -4), (-2, 2, -6) and (0, 2,
		// -4) for the point Grid passes.
		for (int i = 0; i < 3; i++) At(Make("path" + i, path), at.x + i * 2f, 2f, at.z - (i % 2) * 2f);
		PathFollower ship = Make<PathFollower>("ship", scene);
		ship.path = path;
		ship.speed = 10f;
		Make<FaceCam>("billboard", scene);
		Make<Tile>("tile", scene);
		Make<GameCursor>("gameCursor", scene);
	}
}
