/*
 * Sends its object around the positions of the path's children with iTween at linear speed. The
 * path closes back on its first point, and the path object is destroyed once its positions are
 * copied.
 */
using UnityEngine;

public class PathFollower : MonoBehaviour {
	public Transform path;
	public bool randomised = false;
	public float speed = 1f;
	public bool loop = true;
	
	// Use this for initialization
	void Start () {
		// The extra slot repeats the first point, so the route ends where it began.
		var points = new Vector3[path.childCount + 1];
		var reversed = true;
		if(randomised)
			reversed = Random.Range(0, 100) > 50;
		if(reversed) {
			for(int i = 0; i < path.childCount; i++) {
				var tran = path.GetChild(i);
				points[i] = tran.position;
			}
		} else {
			int index = 0;
			for(int i = path.childCount - 1; i >= 0; i--) {
				var tran = path.GetChild(i);
				points[index] = tran.position;
				index++;
			}
		}
		points[points.Length - 1] = points[0];
		transform.position = points[0];
		// The speed field is passed as the tween time, so it sets the seconds per full lap.
		iTween.MoveTo(gameObject, iTween.Hash("position", points[points.Length - 1], "path", points, "time", speed, "delay", 0f, "easetype", "linear", "looptype", loop ? "loop" : "none"));
		Destroy(path.gameObject);
	}
}
