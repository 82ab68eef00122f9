/*
 * Attack marker; Hide deactivates it together with all its children.
 */
using UnityEngine;

public class IndicatorAttack : MonoBehaviour {
	public void Show(Vector3 pos, Camera cam) {
	}

	public void Hide() {
		gameObject.SetActiveRecursively(false);
	}
}
