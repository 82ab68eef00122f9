/*
 * Flat move arrow at height yOffset, centred between two points, facing the second and stretched
 * along its length.
 */
using UnityEngine;

public class IndicatorMoveArrow : MonoBehaviour {
	public float yOffset = 0f;
	
	public float scaleMulti = 1f;
	
	public void Show(Vector3 p1, Vector3 p2) {
		gameObject.SetActiveRecursively(true);
		p1.y = yOffset;  
		p2.y = yOffset;
		var distance = Vector3.Distance(p1, p2);
		// Moving half the distance from p1 lands exactly on the midpoint.
		transform.position = Vector3.MoveTowards(p1, p2, distance / 2);
		transform.LookAt(p2);

		transform.localScale = new Vector3(5, 1, distance * scaleMulti);
	}
	
	public void Hide() {
		gameObject.SetActiveRecursively(false);
	}
}
