/*
 * Shows health as child ticks: the first ticks children are active and the rest hidden, so 3 ticks
 * on 5 children shows three.
 */
using UnityEngine;

public class HPCounters : MonoBehaviour {
	public void Setup(bool setBlue, int ticks) {
		for(int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild(i);
			child.gameObject.active = i < ticks;
		}
	}

	public void SetTickCount(int ticks) {
		for(int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild(i);
			child.gameObject.active = i < ticks;
		}	
	}
}
