/*
 * Draws a flat green marker just above each tile in the editor view.
 */
using UnityEngine;

public class Tile : MonoBehaviour {
	// Draw a tile marker in the editor
    void OnDrawGizmos() {
        Gizmos.color = Color.green;
        Gizmos.DrawCube(transform.position + new Vector3(0f, 0.3f, 0f), new Vector3(0.8f, 0.1f, 0.8f));
    }
}
