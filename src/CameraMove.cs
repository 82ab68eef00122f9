/*
 * The rig that carries the game camera. Follow eases the rig to a target. With allowInput, the
 * arrow or WASD keys and a left-button drag pan the rig over the map, relative to where the
 * camera looks, and stop the following. A left-button gesture counts as a pan drag after 20
 * pixels of movement, and handledTheMouseInput stays true until 0.3 s after release, so a drag
 * is not taken for a click, as CameraOrbit does for turning.
 */
using UnityEngine;

public class CameraMove : MonoBehaviour {
	public bool handledTheMouseInput { get; private set; }

	public bool allowInput = true;
	public float panSpeed = 10f;
	public float dragSpeed = 0.5f;
	public float followTime = 0.3f;

	private Transform target;
	private Vector3 velocity = Vector3.zero;
	private Vector3 dragStart = Vector3.zero;
	private int inputDetection = 0;		// 0=none, 1=tracking, 2=confirmed drag, 3=ending
	private float timer = 0f;
	private Transform cam;

	void Start () {
		handledTheMouseInput = false;
		Camera c = GetComponentInChildren<Camera>();
		cam = c != null ? c.transform : transform;
	}

	public void Follow(Transform t) {
		target = t;
	}

	void Update () {
		if(Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0)) {
			if(handledTheMouseInput && inputDetection != 3) {
				inputDetection = 3;
				timer = 0.3f;
			}
		}
		if(Input.GetMouseButtonDown(0)) {
			dragStart = Input.mousePosition;
			inputDetection = 1;
		}
		if(inputDetection == 1 && allowInput) {
			if((Input.mousePosition - dragStart).magnitude >= 20f) {
				inputDetection = 2;
				handledTheMouseInput = true;
			}
		}
		if(inputDetection == 3) {
			timer -= Time.deltaTime;
			if(timer <= 0) {
				inputDetection = 0;
				handledTheMouseInput = false;
			}
		}

		// panning moves the rig along the ground, relative to the camera's heading
		Vector3 fwd = cam.forward;
		fwd.y = 0;
		fwd = fwd.normalized;
		Vector3 right = new Vector3(fwd.z, 0, -fwd.x);
		Vector3 pan = Vector3.zero;
		if(allowInput) {
			if(Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W)) pan += fwd;
			if(Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S)) pan -= fwd;
			if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) pan += right;
			if(Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) pan -= right;
			pan = pan * panSpeed * Time.deltaTime;
			if(inputDetection == 2) {
				pan -= (right * Input.GetAxis("Mouse X") + fwd * Input.GetAxis("Mouse Y")) * dragSpeed;
			}
		}

		if(pan != Vector3.zero) {
			target = null;
			transform.position += pan;
		} else if(target != null) {
			transform.position = new Vector3(
				Mathf.SmoothDamp(transform.position.x, target.position.x, ref velocity.x, followTime),
				Mathf.SmoothDamp(transform.position.y, target.position.y, ref velocity.y, followTime),
				Mathf.SmoothDamp(transform.position.z, target.position.z, ref velocity.z, followTime));
		}
	}
}
