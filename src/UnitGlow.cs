/*
 * Shows health by swapping the renderer material for one of 13 per-team materials, indexed by the
 * tick count clamped to 0..12. Setup fixes the team, which later SetTickCount calls reuse.
 */
using UnityEngine;

public class UnitGlow : MonoBehaviour {
	public Material[] blue_mats = new Material[13];
	public Material[] red_mats = new Material[13];
	
	private bool setBlue = true;
	
	public void Setup(bool setBlue, int ticks) {
		if(ticks < 0) ticks = 0;
		if(ticks > 12) ticks = 12;
		this.setBlue = setBlue;
		gameObject.GetComponent<Renderer>().material = setBlue ? blue_mats[ticks] : red_mats[ticks];
	}

	public void SetTickCount(int ticks) {
		if(ticks < 0) ticks = 0;
		if(ticks > 12) ticks = 12;
		gameObject.GetComponent<Renderer>().material = setBlue ? blue_mats[ticks] : red_mats[ticks];
	}
}
