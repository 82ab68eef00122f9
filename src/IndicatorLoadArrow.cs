/*
 * Arrow placed at the first point, turned toward the second and stretched to their distance, then
 * animated.
 */
using UnityEngine;

public class IndicatorLoadArrow : MonoBehaviour {
	public void Show(Vector3 p1, Vector3 p2) {
		gameObject.SetActiveRecursively(true);
		var distance = Vector3.Distance(p1, p2);
		transform.position = p1;
		transform.LookAt(p2);
		// A distance of 3 gives a z scale of 2.
		transform.localScale = new Vector3(1, 1, distance / 1.5f);
		animation.Play("arrow_ani");
	}
	
	public void Hide() {
		gameObject.SetActiveRecursively(false);
	}
}
