/*
 * Runs a scripted tutorial one numbered step at a time, driving GameController directly to perform
 * the clicks each message describes. Start registers the script with the lobby, or leaves step at
 * -1 to disable it when there is no lobby. Update waits for the lobby's game and, once it is in
 * tutorial state, marks the special tile and runs step 1. Later steps advance through NextStep,
 * while OnUnitEvent shows the hidden buttons again and adds the follow-up message for steps whose
 * result arrives only after an in-game action ends. Closing removes the arrows, the panel and any
 * open build panel.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
	public Transform arrow;
	
	public NavNode[] buildNodes;
	public NavNode[] moveNodes;
	public NavNode[] infoNodes;
	public NavNode specialNode, enemyNode;
	
	private Lobby lobby;
	private HUD hud;
	private GameController game;
	private CameraMove cm;
	/// <summary>
	/// -1 means inactive and 0 means waiting for the game; NextStep increments first, so its first
	/// call runs case 1.
	/// </summary>
	private int step = -1;
	
	/// <summary>
	/// posHigh lifts the 3D arrow above something standing on a spot, such as a base or unit, while
	/// posLow places it just above a marker or empty tile.
	/// </summary>
	private Vector3 posHigh = new Vector3(0f, 3.5f, 0f);
	private Vector3 posLow = new Vector3(0f, 2.3f, 0f);
	
	public void NextStep()
	{
		// Nothing caps the counter: every call after step 40 lands in default and shows the
		// closing message again.
		step++;
		
		switch(step) {
		case 1: ShowMessage("Welcome to Battlemass.\nThis tutorial will teach you the basics of the game and its rules.");
		break;
		
		case 2: ShowMessage("The game is played in turns with your opponent going first. Your goal is to destroy his main unit, the Base City.");
		ShowArrow(game.activePlayer.mainBase.transform.position + posHigh);
		cm.Follow(game.activePlayer.mainBase.transform);
		break;
		
		case 3: ShowMessage("Turns consist of three phases. The first one being the Combat Phase.");
		// EndTurn runs before the camera follows activePlayer, so it follows the side that is now
		// active rather than the one that went first.
		game.EndTurn(); HideArrow();
		ShowGuiArrow(hud.turnIcon.transform);
		cm.Follow(game.activePlayer.mainBase.transform);
		break;		
		
		case 4: ShowMessage("You can press this button to end/skip a phase.");
		ShowGuiArrow(hud.turnButtons.transform.FindChild("end_phase_button"));
		break;
		
		case 5: ShowMessage("This button will allow you to quickly switch between units you can use in the current phase.");		
		ShowGuiArrow(hud.nextUnitButtons.transform.GetChild(0));
		break;
		
		case 6: ShowMessage("The next phase is your Harvest Phase. During this phase you harvest tiles to collect resources called Edon. You have 6 Edon.");
		// Moves from Combat to Harvest; step 8 calls NextPhase again to reach Build.
		game.NextPhase();
		ShowGuiArrow(hud.edonInfo.transform);
		break;
		
		case 7: ShowMessage("At the start of your turn you will receive 1 Edon. You have no Harvester, lets move on to the Build Phase.");		
		ShowGuiArrow(hud.turnButtons.transform.FindChild("end_phase_button"));
		break;
		
		case 8: ShowMessage("You can construct more units in the Build Phase by selecting your City or a Harvester to build on tiles around it.");
		game.NextPhase();
		ShowArrow(game.activePlayer.mainBase.transform.position + posHigh);
		// Selecting the base shows the build markers that step 9 points at.
		game.ClickOnUnit(game.activePlayer.mainBase.gameObject, true);
		HideGuiArrow();
		break;
		
		case 9: ShowMessage("Select one of the white markers to build on.");
		ShowArrow(buildNodes[0].transform.position + posLow);		
		break;
		
		case 10: ShowMessage("Let's build an Engineer (5 edon) which can be used to build a new Harvester.");
		ShowGuiArrow(hud.buildButtons[0].transform);
		// Clicking the marker opens a build panel, which the next step closes with
		// OnBuildMenuClose.
		game.ClickOnTile(buildNodes[0].gameObject);
		break;
		
		case 11: ShowMessage("Now select the Engineer to build the Harvester. Note that you could wait to move the Engineer in your Combat Phase if you wanted.");
		// The numbers given to OnBuildMenuClose here and in steps 16 and 18 (1, 4, 9) match the
		// ids later looked up with SelectUnit, 4 for the Ant in step 21 and 9 for the Carrier in
		// step 27.
		HideGuiArrow(); game.OnBuildMenuClose(1); hud.CloseLastBuildPanel();
		ShowArrow(buildNodes[0].transform.position + posHigh);
		break;
		
		case 12: ShowMessage("An Engineer can build a Harvester in an open tile around it.");
		SelectUnit(Game.UnitKind.Engineer);
		ShowArrow(buildNodes[1].transform.position + posLow);
		break;
		
		case 13: ShowMessage("It costs nothing to build a Harvester, but your Engineer Unit will be destroyed.");
		game.ClickOnTile(buildNodes[1].gameObject);
		ShowGuiArrow(hud.engyBuildButton.transform);
		HideArrow();
		break;
		
		case 14: ShowMessage("You have 1 Edon left, let's build one more unit, the Ant.");
		// Confirms the Harvester on buildNodes[1], then selects that Harvester so the Ant can be
		// built next to it.
		game.OnConfirmBuildHarvester(true); hud.CloseLastBuildPanel();
		SelectUnit(Game.UnitKind.Building_Harvest);
		ShowGuiArrow(hud.edonInfo.transform);
		ShowArrow(buildNodes[2].transform.position + posLow);
		break;
		
		case 15: ShowMessage("The Ant is a cheap unit which is good for blocking the opponent cause of its high moves count and high health.");
		ShowGuiArrow(hud.buildButtons[1].transform);
		game.ClickOnTile(buildNodes[2].gameObject);
		break;
		
		case 16: ShowMessage("I'll give you 4 more Edon so that we can build a Carrier Unit to use in your next turn.");
		game.OnBuildMenuClose(4); hud.CloseLastBuildPanel();
		ShowGuiArrow(hud.edonInfo.transform);
		ShowArrow(buildNodes[0].transform.position + posLow);
		game.ClickOnUnit(game.activePlayer.mainBase.gameObject, true);
		// Assigns rather than adds, so the balance is exactly 4 whatever remained; the HUD text is
		// refreshed by hand because the field is written directly.
		game.activePlayer.edon = 4; hud.UpdateEdonText();
		break;
		
		case 17: ShowMessage("The Carrier is a flying unit which can pick up land units and move them long distances.");
		ShowGuiArrow(hud.buildButtons[6].transform);
		game.ClickOnTile(buildNodes[0].gameObject);		
		break;
		
		case 18: ShowMessage("Nothing more to do this turn, let's end the turn now.");
		ShowGuiArrow(hud.turnButtons.transform.FindChild("end_turn_button"));
		game.OnBuildMenuClose(9); hud.CloseLastBuildPanel();
		HideArrow();
		break;
		
		case 19: ShowMessage("It is now your opponent's turn. He does not feel like doing anything :)");
		HideGuiArrow(); HideArrow();
		game.EndTurn();
		break;
		
		case 20: ShowMessage("Notice that you received 1 Edon at the start of your turn. Let's select the Ant to learn more about units.");
		// Together with the EndTurn in step 19, this passes the opponent's whole turn with no
		// actions.
		game.EndTurn();
		ShowGuiArrow(hud.edonInfo.transform);
		ShowArrow(buildNodes[2].transform.position + posHigh);
		break;
		
		case 21: ShowMessage("Look at the top-right corner. Here you can see the selected unit's stats.");
		SelectUnit(4);
		ShowGuiArrow(hud.unitInfo[0].transform.GetChild(0).transform);
		break;
		
		case 22: ShowMessage("This is the Unit's Health. The unit will be destroyed when this reaches zero.");
		ShowGuiArrow(hud.unitInfoTxt[0].transform);
		break;
		
		case 23: ShowMessage("This is how many tiles the unit can move per turn. See the blue markers when the Ant was selected.");
		ShowGuiArrow(hud.unitInfoTxt[3].transform);
		break;
		
		case 24: ShowMessage("The first number is how many units this unit is carying and the second number indicates how many it can carry. The Ant can't carry anything.");
		ShowGuiArrow(hud.unitInfoTxt[4].transform);
		break;
		
		case 25: ShowMessage("This is how much damage the unit will cause when attacking an opponent's unit.");
		ShowGuiArrow(hud.unitInfoTxt[5].transform);
		break;
		
		case 26: ShowMessage("This is how far the unit can attack. Being a close ranged unit, the Ant can only attack units in neighbouring tiles. Also see the pink outline around the Ant.");
		ShowGuiArrow(hud.unitInfoTxt[6].transform);
		break;
		
		case 27: ShowMessage("Let's pick the Ant up with the Carrier. First select the Carrier and then select the tile under the Ant to move to.");
		HideGuiArrow(); HideArrow();
		SelectUnit(9);
		break;
		
		case 28: ShowMessage("To load a Unit, select the unit to load (the Ant Unit) and then the Carrier to load into. It must be Carrier above it.");
		// Moves the selected Carrier onto the tile under the Ant; the Next buttons stay hidden
		// until OnUnitEvent shows them.
		game.ClickOnTile(moveNodes[0].gameObject);
		HideButton(true);
		break;
		
		case 29: ShowMessage("An arrow will apear once you selected the Carrier. Select it a second time to confirm and start the loading process.");		
		SelectUnit(4);
		// Ant first, then Carrier, the loading order the message describes.
		SelectUnit(9);
		break;
		
		case 30: ShowMessage("Let's move the Carrier to this tile.");
		ShowArrow(moveNodes[1].transform.position + posLow);
		SelectUnit(9);
		HideButton(true);
		break;
		
		case 31: ShowMessage("waiting ... "); 
		HideArrow();
		game.ClickOnTile(moveNodes[1].gameObject);
		HideButton(true);
		break;
		
		case 32: ShowMessage("waiting ... ");		
		// Unloads the first carried unit; OnUnitEvent case 32 then selects the Ant again.
		hud.OnCarriedUnit1_Button();
		HideButton(true); HideGuiArrow();
		break;
		
		case 33: ShowMessage("These tiles are Wall Tiles. No unit can move through or over them or even attack another unit behind them.");
		ShowArrow(infoNodes[1].transform.position + posHigh);
		cm.Follow(infoNodes[1].transform);
		break;
		
		case 34: ShowMessage("Oh, look! There's an enemy unit and it only has 1 health left. Let's shoot at it. While your unit is selected, select an enemy unit.");
		// Steps 35 and 36 pick this enemy through SelectOppUnit(4), which finds only a unit of
		// notActivePlayer whose id is 4.
		Unit enemyUnit = game.SpawnUnit(game.notActivePlayer, 4, null, 0, 1, -1, 0, null, enemyNode, true);
		ShowArrow(enemyUnit.transform.position + posHigh);
		cm.Follow(enemyUnit.transform);
		break;
		
		case 35: ShowMessage("See the targeting cursor came up. That means your unit can attack that one. Now touch it a second time.");
		SelectOppUnit(4);
		break;
		
		case 36: ShowMessage("waiting ...");
		// The second click on the same enemy is the confirming touch the previous message asks
		// for.
		SelectOppUnit(4);
		HideArrow();
		HideButton(true);
		break;
		
		case 37: ShowMessage("During the Harvest Phase you may choose each of your Harvester Units to harvest one tile each.");
		HideGuiArrow();
		game.NextPhase();
		cm.Follow(specialNode.transform);
		break;
		
		case 38: ShowMessage("Each tile is worth 1 Edon, except for these special tiles which will give you 2 Edon.");
		ShowArrow(specialNode.transform.position + posLow);
		cm.Follow(specialNode.transform);
		break;
		
		case 39: ShowMessage("Notice how this Harvester has a certain range it can harvest at. Let's Harvest that special tile.");
		SelectUnit(Game.UnitKind.Building_Harvest);
		break;
		
		case 40: ShowMessage("waiting ...");
		// With the Harvester selected in step 39, clicking the special tile harvests it.
		game.ClickOnTile(specialNode.gameObject);
		// Hidden like the other waiting steps, so Next cannot skip the message OnUnitEvent shows.
		HideButton(true);
		break;
		
		default:
		ShowMessage("You have reached the end of the tutorial.\n\nEnjoy the game :)");
		HideGuiArrow(); HideArrow();
		// Stops the GUI arrow's animation and hides the first button; Closing repeats the arrow
		// teardown if the panel is closed instead.
		lobby.tutorialArrow.GetChild(0).animation.Stop();
		lobby.tutorialButtons[0].Hide(true);
		break;
		}
	}
	
	// Use this for initialization
	void Start ()
	{		
		// Runs before the lobby check so the 3D arrow is hidden even when the tutorial stays
		// disabled.
		HideArrow();		
		lobby = Game.Instance.lobby;
		
		if (lobby == null) {
			// With step at -1, Update returns at once every frame and never starts a tutorial.
			step = -1;
			return;
		} else {
			lobby.SetTutorialController(this);
		}
		
		hud = lobby.hud;
		
		step = 0;
	}
	
	// Update is called once per frame
	void Update () {
		if (step == -1) {
			return;
		}
		
		// Polled each frame while step is 0; if the game exists but is not in tutorial state, game
		// and cm are assigned again each frame. Once NextStep sets step to 1, this block no longer
		// runs.
		if (step == 0 && lobby.game != null) {
			game = lobby.game;
			cm = game.cm;
			
			if (lobby.game.GameState == GameController.State.tutorial) {
				// Only specialNode is marked as special, the tile steps 38 to 40 harvest.
				game.mapData.CreateSpecialTiles(game.specialTileFx, new string[]{specialNode.Ident});
				
				lobby.tutorialArrow.GetChild(0).animation.Play();
				lobby.tutorialButtons[0].Hide(false);
				
				lobby.tuturialPanel.BringIn("tutorial");				
				NextStep();
			}
		}
	}
	
	private void ShowMessage(string s)
	{
		lobby.tutorialMessage.Text = s;
	}
	
	private void HideArrow()
	{
		arrow.gameObject.SetActiveRecursively(false);
	}
	
	private void ShowArrow(Vector3 pos)
	{
		arrow.gameObject.SetActiveRecursively(true);
		arrow.position = pos; 
	}
	
	private void HideGuiArrow()
	{
		lobby.tutorialArrow.parent = lobby.transform;
		// Parks the GUI arrow far off screen instead of disabling it, reparented to the lobby so
		// it stops following its last target.
		lobby.tutorialArrow.position = new Vector3(0f, 5000f, -20f);		
	}
	
	private void ShowGuiArrow(Transform p)
	{
		lobby.tutorialArrow.parent = p;
		// Parenting makes the arrow move with its target; it takes the target's x and y with a
		// fixed z of -55.
		lobby.tutorialArrow.position = new Vector3(p.position.x, p.position.y, -55f);
	}
	
	public void Closing()
	{
		HideGuiArrow(); HideArrow();
		lobby.tutorialArrow.GetChild(0).animation.Stop();
		lobby.tuturialPanel.Dismiss();
		
		//special case, close panel before closing
		// Any step that left a build panel open (10, 13, 15, 17) closes it, or the flag stays set
		// and blocks the next match's clicks.
		if (hud.buildPanelOpen) {
			hud.CloseLastBuildPanel();
		}
	}
	
	private void SelectOppUnit(int id)
	{
		// Selects the first match only; nothing happens when no enemy unit has that id.
		foreach(Unit u in game.notActivePlayer.units) {
			if (u.id == id) {
				game.ClickOnUnit(u.gameObject, true);
				break;
			}
		}
	}
	
	private void SelectUnit(int id)
	{
		foreach(Unit u in game.activePlayer.units) {
			if (u.id == id) {
				game.ClickOnUnit(u.gameObject, true);
				break;
			}
		}
	}
	
	/// <summary>
	/// Picks the first unit of that kind, so step 39 selects whichever Harvester comes first in
	/// activePlayer.units.
	/// </summary>
	private void SelectUnit(Game.UnitKind k)
	{
		foreach(Unit u in game.activePlayer.units) {
			if (u.kind == k) {
				game.ClickOnUnit(u.gameObject, true);
				break;
			}
		}
	}
	
	private void HideButton(bool h)
	{
		// Hides or shows both tutorial buttons, while Start's step 0 path and default touch only
		// the first.
		lobby.tutorialButtons[0].Hide(h);
		lobby.tutorialButtons[1].Hide(h);
	}
	
	public void OnUnitEvent()
	{
		// Shows the buttons on every event, even at steps with no case below, which is what lets
		// steps that hid them continue.
		HideButton(false);
	
		switch(step) {
		// Runs once the Carrier sent in step 31 finishes its move to moveNodes[1].
		case 31: ShowMessage("Unload the Ant Unit here by selecting this button. You can load and unload as many times as you like in a turn.");
		ShowGuiArrow(hud.carriedUnits.transform);		
		break;
		
		case 32: ShowMessage("I've selected the Ant Unit. See how it cannot move to this tile? These are Air Tiles and only flying units can move over them.");
		SelectUnit(4);
		ShowArrow(infoNodes[0].transform.position + posLow);
		cm.Follow(infoNodes[0].transform);
		break;
		
		// Follows the attack confirmed in step 36 and points at the phase button that step 37
		// presses.
		case 36: ShowMessage("Almost done. Let's have a quick look at Harvesting.");
		ShowGuiArrow(hud.turnButtons.transform.FindChild("end_phase_button"));
		break;
		
		case 40: ShowMessage("Notice how the tile changed colour. This tile is now in a decaying state and cannot be harvested again. After 3 turns it will be removed and become an Air Tile!");
		cm.Follow(specialNode.transform);
		break;
		}
	}
}
