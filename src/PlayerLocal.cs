/*
 * Turns the local player's mouse and keyboard input into tile, unit and hover calls on the shared
 * GameController. A raycast decides whether a release lands on a tile or a unit, and a release
 * that nothing handles clears the selection.
 */
using UnityEngine;

public class PlayerLocal : Player
{	
	public PlayerLocal(bool is_player_one, bool is_blue, string id, string name, GameController game) 
		: base(is_player_one, is_blue, id, name, game)
	{		
	}
	
	public override void Update()
	{		
		// Past this guard, a unit must be selected or the left button just released, so the Escape
		// and Space checks below only fire in such frames.
		if (game.cr.handledTheMouseInput || game.cm.handledTheMouseInput || !((Input.GetMouseButtonUp(0) || game.selectedUnit != null) && !UIManager.instance.DidAnyPointerHitUI() && game.allowInput)) {
			return;
		}
		
		if (game.hud.buildPanelOpen) {
			return;
		}
		
		if (Input.GetKeyUp(KeyCode.Escape)) {
			game.ClearUnitSelection();
			return;
		}
		
		if (Input.GetKeyUp(KeyCode.Space)) {
			game.SelectNextUnit();
			return;
		}
		
		if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
			return;
		}
		
		Ray ray = game.mainCamera.ScreenPointToRay(Input.mousePosition);
		bool clear = Input.GetMouseButtonUp(0);
		
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 500f, game.rayMask)) {
			// The hit object's layer index is turned into a single-bit mask to compare with the
			// LayerMask values; layer 8 gives 256.
			int targetLayer = 1 << hit.collider.gameObject.layer;
			
			if (targetLayer == game.layerTiles.value) {
				if (Input.GetMouseButtonUp(0)) {
					clear = !game.ClickOnTile(hit.collider.gameObject);
				} else {
					game.HoverOverTile(hit.collider.gameObject);
				}
			}
			
			if (targetLayer == game.layerUnits.value) {
				if (Input.GetMouseButtonUp(0)) {
					clear = false;
					// The collider sits on a child object, so its parent is passed as the unit.
					game.ClickOnUnit(hit.collider.transform.parent.gameObject, true);
				}
			}
		}
		
		if (clear) {
			game.ClearUnitSelection();
		}		
	}
}
