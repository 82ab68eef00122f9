/*
 * Drives the in-game overlay: a cursor sprite that follows a world position, help messages that
 * can be turned off one index at a time and are saved in PlayerPrefs, turn and next-unit buttons,
 * unit info panels, the edon counter, the build menu and engineer build popup, a browser over all
 * unit prefabs, and menu actions that end the match. CreateBuildList must run before
 * ShowBuildPanel or a build hover, because both read the Unit prefab stored in each button's Data.
 * Every help flag is false until LoadPrefs or ResetHelpPrefs runs, so until then ShowHelpMessage
 * dismisses every indexed message. buildPanelOpen and isEngyMenu are set when a build panel opens
 * and decide what Escape closes in Update.
 */
using System.Collections.Generic;
using UnityEngine;
using Battlemass.Common;



/// <summary>
/// Every UI call goes through the referenced managers and sprites; game state is read from
/// lobby.game and Game.Instance.
/// </summary>
public class HUD : MonoBehaviour
{
    // REFERENCES
    public Lobby lobby;
    /// <summary>
    /// Shows the text set by ShowHelpMessage; helpTextDisableButton lets the player switch off the
    /// current indexed message through OnHelpDisable.
    /// </summary>
    public UIPanelManager helpPanel;
    public SpriteText helpText;
    public UIButton helpTextDisableButton;
    public UIPanelManager turnButtons;
    public UIPanelManager nextUnitButtons;
    public SpriteText turnText;
    public PackedSprite turnIcon;
    public PackedSprite[] unitInfoIcon;
    public SpriteText edonInfo;
    public UIButton carriedUnits;
    public PackedSprite carriedUnitIcos;

    // BUILD MENU
    public UIPanelManager buildMenu;
    public Transform buildPopup;
    public UIButton engyBuildButton;


    // HELP SCREEN
    public UIPanelManager unitHelpScreen;
    public PackedSprite unitHelpIcon;
    public SpriteText unitHelpNumber;
    public SpriteText unitHelpName;


    /// <summary>
    /// Screen-space marker that Update keeps over cursorTarget while cursorVisible is true.
    /// </summary>
    public PackedSprite cursor;
    public bool cursorVisible;
    public Vector3 cursorTarget = Vector3.zero;
    

    // BE SURE TO KEEP EACH PANEL AT THE SAME OFFSET FROM EACH OTHER BECAUSE OF THE BUILD MENU
    // ALSO KEEP THE BUILD MENU BELOW THE OTHER POPUPS
    // BUTTONS ON THE LEFT
    public UIPanelManager[] unitInfo = new UIPanelManager[3];
    // 0 - HP
    // 1 - SHIELD
    // 2 - AIR UNIT
    // 3 - MOVES LEFT
    // 4 - CARRYING UNITS
    // 5 - ATTACK
    // 6 - RANGE
    public SpriteText[] unitInfoTxt = new SpriteText[7];
    /// <summary>
    /// Filled in unitFabs order by CreateBuildList; each button's Data holds the Unit prefab
    /// GameObject that the build methods read back.
    /// </summary>
    public UIButton[] buildButtons = new UIButton[7];
    /// <summary>
    /// Hover popup texts: 0 cost, 1 start HP, 2 moves, 3 range, 4 damage, 5 capacity, 6 name and
    /// description.
    /// </summary>
    public SpriteText[] buildInfos = new SpriteText[7];
    /// <summary>
    /// Index 0 is shown and scaled on hover by OnHoverEngyButton; CreateBuildList hides index 1.
    /// </summary>
    public PackedSprite[] engyBuildIcons = new PackedSprite[2];

    public UIButton[] menuButtons;

    /// <summary>
    /// Same order as buildInfos, except slot 6 holds only the description.
    /// </summary>
    public SpriteText[] unitHelpInfos = new SpriteText[7];
    /// <summary>
    /// True while the engineer popup is the open build panel, so CloseLastBuildPanel cancels it and
    /// not the build menu.
    /// </summary>
    private bool isEngyMenu;
    /// <summary>
    /// Build button under the pointer; GUIBuild treats it as the chosen unit.
    /// </summary>
    private IUIObject hoverBuildButton;
    private IUIObject tapBuildButton;

    /// <summary>
    /// Read by Update to decide whether Escape closes a build panel.
    /// </summary>
    [HideInInspector]
    public bool buildPanelOpen;


    // HELP PREFS
    private bool[] helpEnabled = new bool[Game.HELP.Length];
    /// <summary>
    /// Index of the help message on screen, or -1 when none is shown or the message has no index.
    /// </summary>
    private int currHelpNumber = -1;

    /// <summary>
    /// Index into lobby.game.unitFabs for the unit help browser; it wraps at both ends.
    /// </summary>
    private int currHelpUnit = 0;


    private void Start()
    {
        cursor.Hide(true);
    }


    private void Update()
    {
        if (buildPanelOpen)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
                CloseLastBuildPanel();
        }

        if (cursorVisible)
        {
            // Projects the target from the game camera to screen pixels, then into the UI ray
            // camera's world space, so the marker follows the target while the view moves; z is
            // flattened to 0 to keep it on the UI plane.
            Vector3 pos = UIManager.instance.rayCamera.ScreenToWorldPoint(lobby.game.mainCamera.WorldToScreenPoint(cursorTarget));
            pos.z = 0;
            cursor.transform.position = pos;
        }
    }


    public void ShowCursor(Vector3 tarPos)
    {
        cursorTarget = tarPos;
        cursorVisible = true;
        cursor.Hide(false);
        cursor.PlayAnim(0);
    }

    public void HideCursor()
    {
        cursorVisible = false;
        cursor.StopAnim();
        cursor.Hide(true);
    }


    public bool ShowHelpMessage(int helpNumber, bool show, string msg)
    {
        if (Game.Instance.gameType == Game.GameType.Tutorial) return false;

        // An index inside helpEnabled that the player switched off dismisses any shown message and
        // returns false. Indices outside the array, such as -1 for unit descriptions, skip this
        // check and always go on to show.
        if (helpNumber >= 0 && helpNumber < helpEnabled.Length)
        {
            // DISABLED
            if (!helpEnabled[helpNumber])
            {
                helpPanel.Dismiss();
                currHelpNumber = -1;
                return false;
            }
        }

        if (show && !string.IsNullOrEmpty(msg))
        {
            // An unindexed message has no flag to clear, so the disable button is hidden and
            // OnHelpDisable is not offered while currHelpNumber is -1.
            if (helpNumber == -1)
                helpTextDisableButton.Hide(true);
            else
                helpTextDisableButton.Hide(false);
            currHelpNumber = helpNumber;
            helpText.Text = msg;
            helpPanel.BringIn(0);
        }
        else
        {
            helpPanel.Dismiss();
            currHelpNumber = -1;
        }
        return true;
    }

    public void SetTurnText(string ico, string msg)
    {
        turnIcon.PlayAnim(ico);
        turnText.Text = msg;
    }

    /// <summary>
    /// show_end_turn picks which of the two turn buttons is brought in; hiding dismisses both
    /// panels.
    /// </summary>
    public void ShowTurnButton(bool show, bool show_end_turn)
    {
        if (!show)
        {
            turnButtons.Dismiss();
            nextUnitButtons.Dismiss();
        }
        else
        {
            turnButtons.BringIn(show_end_turn ? "end_turn_button" : "end_phase_button");
            nextUnitButtons.BringIn("next_unit_button");
        }
    }

    public void HideUnitInfo()
    {
        unitInfo[0].Dismiss();
        unitInfo[1].Dismiss();
        unitInfo[2].Dismiss();
    }

    public void ShowUnitInfo(Unit unit)
    {
        // Sprite animations are named by two-digit id: id 7 gives "07", id 12 gives "12". The same
        // padding is used for every unit icon here.
        string icoName = (unit.id < 10 ? "0" : string.Empty) + unit.id.ToString();

        // Blue units use icon slot 0, all others slot 1, and the unused slot is hidden.
        if (unit.owner.isBlue)
        {
            unitInfoIcon[0].PlayAnim(icoName);
            unitInfoIcon[0].Hide(false);
            unitInfoIcon[1].Hide(true);
        }
        else
        {
            unitInfoIcon[1].PlayAnim(icoName);
            unitInfoIcon[1].Hide(false);
            unitInfoIcon[0].Hide(true);
        }

        unitInfoTxt[0].Text = unit.currHp.ToString();

        // AIR UNIT -> NO SHIELD NUMBERS
        unitInfoTxt[1].gameObject.SetActiveRecursively(unit.type != Game.UnitType.Flyer);
        // Air units show the air label in slot 2 in place of the shield number in slot 1.
        unitInfoTxt[2].gameObject.SetActiveRecursively(unit.type == Game.UnitType.Flyer);

        unitInfoTxt[3].Text = unit.currMoves + "/" + unit.moves;
        // At most one carried unit is counted, so a carrier holding a unit with capacity 2 reads
        // "1/2".
        unitInfoTxt[4].Text = (unit.carryUnit == null ? 0 : 1) + "/" + unit.capacity;
        unitInfoTxt[5].Text = unit.damage.ToString();
        unitInfoTxt[6].Text = unit.range.ToString();

        // Index -1 always shows the description, since it skips the disabled check.
        ShowHelpMessage(-1, true, unit.descr);

        // CARRIED UNITS
        if (unit.carryUnit != null && (unit.owner.isBlue || Game.Instance.gameType == Game.GameType.HotSeat && unit.owner == lobby.game.activePlayer))
        {
            // Reached when the unit carries something and its owner is blue or, in hot seat, is
            // the active player; && binds tighter than ||, so the hot seat check applies only to
            // non-blue owners.
            icoName = (unit.carryUnit.id < 10 ? "0" : string.Empty) + unit.carryUnit.id.ToString();
            carriedUnits.gameObject.SetActiveRecursively(true);
            carriedUnitIcos.PlayAnim(icoName);
        }
        else
            carriedUnits.gameObject.SetActiveRecursively(false);

        // Panel 0 always appears; panels 2 and 1 are overlays marking spent moves and spent
        // attacks, and only appear in the combat phase for units the viewer controls.
        unitInfo[0].BringIn(0);
        if (lobby.game.phase == Phase.Combat && (unit.owner.isBlue || (Game.Instance.gameType == Game.GameType.HotSeat && unit.owner == lobby.game.activePlayer)))
        {
            // MOVES LEFT
            if (unit.currMoves < 1 || unit.moves == 0)
            {
                // With no moves left the number is blanked and the overlay shown, e.g. 0/3 moves
                // or a unit with 0 moves at all.
                unitInfoTxt[3].Text = string.Empty;
                unitInfo[2].BringIn(0);
            }
            else
                unitInfo[2].Dismiss();

            // ATTACK DAMAGE
            if (unit.didAttack || unit.damage == 0)
            {
                // A unit that attacked, or has 0 damage, gets its attack number blanked and the
                // attack overlay shown.
                unitInfoTxt[5].Text = string.Empty;
                unitInfo[1].BringIn(0);
            }
            else
                unitInfo[1].Dismiss();
        }
        else
        {
            unitInfo[1].Dismiss();
            unitInfo[2].Dismiss();
        }
    }

    public void UpdateEdonText()
    {
        // Hot seat shows the active player's edon, other modes the local player's; a value of 0 is
        // tinted red, e.g. "[#FF0000]0", and any other white.
        if (Game.Instance.gameType == Game.GameType.HotSeat)
            edonInfo.Text = (lobby.game.activePlayer.edon == 0 ? "[#FF0000]" : "[#FFFFFF]") + lobby.game.activePlayer.edon.ToString();
        else
            edonInfo.Text = (lobby.game.localPlayer.edon == 0 ? "[#FF0000]" : "[#FFFFFF]") + lobby.game.localPlayer.edon.ToString();
    }

    /// <summary>
    /// Shows a given value in the same format, without reading any player.
    /// </summary>
    public void UpdateEdonText(int forcedValue)
    {
        edonInfo.Text = (forcedValue == 0 ? "[#FF0000]" : "[#FFFFFF]") + forcedValue.ToString();
    }

    public void ShowBuildPanel()
    {
        // Refreshes each button's no_build overlay: shown when the selected node can't take the
        // unit or the active player's edon is below its cost, e.g. edon 40 against cost 50.
        for (int i = 0; i < 7; ++i)
        {
            Unit unit = (buildButtons[i].Data as GameObject).GetComponent<Unit>();

            // FOR THE DEMO, YOU CANNOT BUILD PLASMA SILO OR ANTI-AIR
            if (Game.Instance.IS_DEMO)
            {
                // In demo builds ids 6 and 8 always get the overlay and skip the checks.
                if (unit.id == 6 || unit.id == 8)
                {
                    buildButtons[i].transform.FindChild("no_build").GetComponent<PackedSprite>().Hide(false);
                    continue;
                }
            }

            if (lobby.game.selectedNode.CanBuildUnitOn(unit) && lobby.game.activePlayer.edon >= unit.cost)
                buildButtons[i].transform.FindChild("no_build").GetComponent<PackedSprite>().Hide(true);
            else
                buildButtons[i].transform.FindChild("no_build").GetComponent<PackedSprite>().Hide(false);
        }
        // Marks the build menu, not the engineer popup, as the panel Escape closes.
        isEngyMenu = false;
        buildPanelOpen = true;
        buildMenu.BringIn(0);
    }

    public void ShowEngyBuildPopup(Unit engy, NavNode targetTile)
    {
        // Only the flags and the popup are set; the confirm and cancel buttons later report the
        // choice through OnConfirmBuildHarvester.
        isEngyMenu = true;
        buildPanelOpen = true;
        lobby.popupManager.BringIn("build_window");
    }

    public void CloseLastBuildPanel()
    {
        if (isEngyMenu)
            GUIEngyBuildCancel();
        else
            GUICancelBuild();
    }

    public void CreateBuildList()
    {
        // Clears any stale hover and parks the stat popup at y 3000, the position used throughout
        // as hidden.
        hoverBuildButton = null;
        buildPopup.localPosition = new Vector3(0, 3000, 0);

        string icoName = string.Empty;

        // FIND UNITS
        int unitNum = 0;
        Unit[] units = new Unit[7];
        Unit engyBuildIco = null;

        // The first seven non-Building prefabs in unitFabs order fill the seven slots; a prefab of
        // kind Building_Harvest that took no slot becomes the engineer icon, and a later one
        // replaces an earlier one.
        foreach (GameObject go in lobby.game.unitFabs)
        {
            Unit unit = go.GetComponent<Unit>();
            if (unit.type != Game.UnitType.Building && unitNum < 7)
            {
                units[unitNum] = unit;
                ++unitNum;
            }
            else if (unit.kind == Game.UnitKind.Building_Harvest)
            {
                engyBuildIco = unit;
            }
        }



        // Assumes at least seven non-Building prefabs were found; a null slot would throw here.
        for (int i = 0; i < 7; ++i)
        {
            buildButtons[i].Data = units[i].gameObject;
            buildButtons[i].AddInputDelegate(OnHoverBuildButton);
            icoName = (units[i].id < 10 ? "0" : string.Empty) + units[i].id.ToString();
            buildButtons[i].transform.FindChild("unit_ico").GetComponent<PackedSprite>().PlayAnim(icoName);

            // FOR THE DEMO, YOU CANNOT BUILD PLASMA SILO OR ANTI-AIR
            if (Game.Instance.IS_DEMO)
            {
                if (units[i].id == 6 || units[i].id == 8)
                {
                    buildButtons[i].transform.FindChild("no_build").GetComponent<PackedSprite>().Hide(false);
                    continue;
                }
            }

            buildButtons[i].transform.FindChild("no_build").GetComponent<PackedSprite>().Hide(true);
        }

        // ENGINEERS BUILD ICON
        engyBuildButton.Data = engyBuildIco.gameObject;
        // Each call adds the hover delegates again to the same buttons.
        engyBuildButton.AddInputDelegate(OnHoverEngyButton);
        engyBuildIcons[0].Hide(false);
        engyBuildIcons[1].Hide(true);
    }


    public void SavePrefs()
    {
        try
        {
            // Each flag is stored as key "hlp" plus its index, 1 for enabled and 0 for disabled;
            // exceptions are swallowed, so a failed save leaves flags only in memory.
            for (int i = 0; i < helpEnabled.Length; ++i)
                PlayerPrefs.SetInt("hlp" + i, helpEnabled[i] ? 1 : 0);
        }
        catch
        {
        }
    }

    public void ResetHelpPrefs()
    {
        try
        {
            // Turns every message back on, both in memory and in the saved keys.
            for (int i = 0; i < helpEnabled.Length; ++i)
            {
                helpEnabled[i] = true;
                PlayerPrefs.SetInt("hlp" + i, 1);
            }
        }
        catch
        {
        }
    }

    public void LoadPrefs()
    {
        try
        {
            // A missing key defaults to 1, so messages are enabled unless saved as 0.
            for (int i = 0; i < helpEnabled.Length; ++i)
                helpEnabled[i] = PlayerPrefs.GetInt("hlp" + i, 1) == 1;
        }
        catch
        {
        }
    }

    public void GUIHlpPrevUnit()
    {
        // Going back from index 0 wraps to the last prefab.
        currHelpUnit--;
        if (currHelpUnit < 0)
            currHelpUnit = lobby.game.unitFabs.Length-1;

        UpdateUnitHelpInfo();
    }

    public void GUIHlpNextUnit()
    {
        // Going past the last prefab wraps to index 0.
        currHelpUnit++;
        if (currHelpUnit >= lobby.game.unitFabs.Length)
            currHelpUnit = 0;
        UpdateUnitHelpInfo();
    }


    private void UpdateUnitHelpInfo()
    {
        // Shown one-based: index 2 of 12 prefabs reads "3 / 12".
        unitHelpNumber.Text = (currHelpUnit + 1).ToString() + " / " + lobby.game.unitFabs.Length.ToString();
        Unit unit = lobby.game.unitFabs[currHelpUnit].GetComponent<Unit>();

        unitHelpName.Text = unit.unitName;
        unitHelpInfos[0].Text = unit.cost.ToString();
        unitHelpInfos[1].Text = unit.startHp.ToString();
        unitHelpInfos[2].Text = unit.moves.ToString();
        unitHelpInfos[3].Text = unit.range.ToString();
        unitHelpInfos[4].Text = unit.damage.ToString();
        unitHelpInfos[5].Text = unit.capacity.ToString();
        unitHelpInfos[6].Text = unit.descr;

        string icoStr = (unit.id < 10 ? "0" : string.Empty) + unit.id.ToString();
        unitHelpIcon.PlayAnim(icoStr);
    }

    public void ShowUnitHelpScreen()
    {
        UpdateUnitHelpInfo();

        unitHelpScreen.BringIn(0);
    }

    public void GUICloseHelp()
    {
        unitHelpScreen.Dismiss();
    }

    public void GUISelectNextUnit()
    {
        lobby.game.SelectNextUnit();
    }

    public void GUIEngyBuildCancel()
    {
        buildPanelOpen = false;
        lobby.popupManager.Dismiss();
        lobby.game.OnConfirmBuildHarvester(false);
    }


    public void GUIEngyBuildHarvester()
    {
        buildPanelOpen = false;
        lobby.popupManager.Dismiss();
        lobby.game.OnConfirmBuildHarvester(true);
    }

    public void OnHelpDisable()
    {
        // Marks the message currently shown as disabled and saves at once; the button is hidden
        // for index -1, so currHelpNumber is a valid index here.
        helpEnabled[currHelpNumber] = false;
        SavePrefs();
        // Hides the panel: either help 0 is disabled and the message is dismissed, or show is
        // false and the else branch dismisses it.
        ShowHelpMessage(0, false, null);
    }


    public void GUIEndGameConfirm()
    {
        lobby.game.StartExit(true);
    }



    public void OnHoverEngyButton(ref POINTER_INFO ptr)
    {
        // The icon grows to 1.2 scale while the pointer moves over the engineer button and returns
        // to 1 when it moves off.
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.MOVE: 
                engyBuildIcons[0].transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                engyBuildIcons[0].transform.localScale = Vector3.one;
                break;
        }
    }

    public void OnHoverBuildButton(ref POINTER_INFO ptr)
    {
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.MOVE:
                // Only a change of target refreshes the popup, so moving within one button does no
                // work each frame.
                if (ptr.targetObj != hoverBuildButton && ptr.targetObj != null)
                {
                    hoverBuildButton = ptr.targetObj;
                
                    hoverBuildButton.transform.FindChild("unit_ico").localScale = new Vector3(1.2f, 1.2f, 1.2f);
                    // The stat popup moves to the hovered button's local position, which relies on
                    // the panels keeping the same offsets.
                    buildPopup.transform.localPosition = (hoverBuildButton).transform.localPosition;

                    Unit unit = ((hoverBuildButton).Data as GameObject).GetComponent<Unit>();
                    // Cost is red when the active player can't afford it, blue otherwise.
                    buildInfos[0].Text = (lobby.game.activePlayer.edon < unit.cost ? "[#FF0000]" : "[#0031a6]") + unit.cost.ToString();
                    buildInfos[1].Text = unit.startHp.ToString();
                    buildInfos[2].Text = unit.moves.ToString();
                    buildInfos[3].Text = unit.range.ToString();
                    buildInfos[4].Text = unit.damage.ToString();
                    buildInfos[5].Text = unit.capacity.ToString();
                    buildInfos[6].Text = "[#5500FF]" + unit.unitName + "\n" + unit.descr;

                    // FOR THE DEMO, YOU CANNOT BUILD PLASMA SILO OR ANTI-AIR
                    if (Game.Instance.IS_DEMO)
                    {
                        if (unit.id == 6 || unit.id == 8)
                        {
                            buildInfos[6].Text += "\n\n[#FF0000]Not available in Demo";
                        }
                    }
                }
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                // Leaving a button parks the popup back at y 3000 and restores the icon scale.
                if (hoverBuildButton != null)
                {
                    buildPopup.transform.localPosition = new Vector3(0, 3000, 0);
                    hoverBuildButton.transform.FindChild("unit_ico").localScale = Vector3.one;
                    hoverBuildButton = null;
                }

                break;
        }
    }

    public void GUICancelBuild()
    {
        // TEST VERSION ---------------------
        if (hoverBuildButton != null)
        {
            // Resets the first child's scale and parks the popup for both the hovered and the
            // tapped button before the menu closes.
            buildPopup.transform.localPosition = new Vector3(0, 3000, 0);
            hoverBuildButton.transform.GetChild(0).localScale = Vector3.one;
            hoverBuildButton = null;
        }

        if (tapBuildButton != null)
        {
            buildPopup.transform.localPosition = new Vector3(0, 3000, 0);
            tapBuildButton.transform.GetChild(0).localScale = Vector3.one;
            tapBuildButton = null;
        }
        // END TEST -------------------------

        buildPanelOpen = false;
        // Closing without building passes 0 to OnBuildMenuClose, where GUIBuild passes the chosen
        // unit id.
        buildMenu.Dismiss();
        lobby.game.OnBuildMenuClose(0);
    }

    public void GUIBuild2()
    {
        // Builds from the tapped button, checked through the game's CanBuildOnSelectedTile instead
        // of the node.
        if (tapBuildButton != null)
        {
            Unit unit = ((tapBuildButton).Data as GameObject).GetComponent<Unit>();

            if (lobby.game.CanBuildOnSelectedTile(unit) && lobby.game.activePlayer.edon >= unit.cost)
            {
                buildPopup.transform.localPosition = new Vector3(0, 3000, 0);
                tapBuildButton.transform.GetChild(0).localScale = Vector3.one;

                buildPanelOpen = false;
                buildMenu.Dismiss();
                lobby.game.OnBuildMenuClose((byte)unit.id);


                tapBuildButton = null;
                // Restores all seven icons, since any of them may still be scaled.
                for (int i = 0; i < 7; ++i)
                {
                    buildButtons[i].transform.FindChild("unit_ico").localScale = Vector3.one;
                }
            }
        }
    }

    public void GUIBuild()
    {
        // Builds the hovered unit; a demo-locked unit, an unbuildable node or too little edon
        // leaves the menu open with no feedback.
        if (hoverBuildButton != null)
        {
            Unit unit = ((hoverBuildButton).Data as GameObject).GetComponent<Unit>();

            // FOR THE DEMO, YOU CANNOT BUILD PLASMA SILO OR ANTI-AIR
            if (Game.Instance.IS_DEMO)
            {
                if (unit.id == 6 || unit.id == 8)
                {
                    return;
                }
            }

            if (lobby.game.selectedNode.CanBuildUnitOn(unit) && lobby.game.activePlayer.edon >= unit.cost)
            {
                buildPopup.transform.localPosition = new Vector3(0, 3000, 0);
                hoverBuildButton.transform.GetChild(0).localScale = Vector3.one;

                buildPanelOpen = false;
                buildMenu.Dismiss();
                // The unit id is narrowed to a byte for OnBuildMenuClose.
                lobby.game.OnBuildMenuClose((byte)unit.id);


                hoverBuildButton = null;
            }
        }
    }
    public void OnPhaseButton()
    {
        lobby.game.OnPhaseButton();
    }

    public void GUIOpenMenu()
    {
        lobby.ShowMenu();
    }

    public void GUIMenuResume()
    {
        lobby.HideLastPopup();
    }

    public void GUIMenuExit()
    {
        lobby.game.StartExit(true);
    }

    public void GUIMenuDraw()
    {
        // The callback gets the player's choice; "no" and "yes" are the button labels.
        lobby.ShowConfirmWindow(_GUIMenuDraw, "Are you sure you want to request a draw and end this match? Your opponent must be online in this match and can refuse this request.", "no", "yes");
    }

    public void _GUIMenuDraw(bool yes)
    {
        if (yes)
        {
            // GAME END - DRAW
            lobby.net.Send(OperationCode.EndGameDraw, ChannelCode.Default, new Dictionary<byte, object>
                  { { ParameterCode.MatchId, Game.Instance.matchId } });


            // After sending the draw request over the network with the match id, exit starts with
            // false, unlike the plain exit paths that pass true.
            lobby.game.StartExit(false);
        }
        else
            lobby.ShowMenu();
    }

    public void GUIMenuGiveUp()
    {
        lobby.ShowConfirmWindow(_GUIMenuGiveUp, "Are you sure you want to give-up and end this match? Your opponent will automatically win this match.", "no", "yes");
    }

    public void _GUIMenuGiveUp(bool yes)
    {
        if (yes)
        {
            // GAME END - LOSS
            lobby.net.Send(OperationCode.EndGameLoss, ChannelCode.Default, new Dictionary<byte, object>
                  { { ParameterCode.MatchId, Game.Instance.matchId } });


            // Giving up also marks the match as deleted and drops it from the lobby list before
            // exiting.
            lobby.game.match_was_deleted = true;
            lobby.RemoveMatchFromList(Game.Instance.matchId);
            lobby.game.StartExit(false);
        }
        else
            lobby.ShowMenu();
    }

    public void OnCarriedUnit1_Button()
    {
        lobby.game.OnCarriedUnit_Button();
    }
}
