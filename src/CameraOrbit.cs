/*
 * Orbits the camera around a pivot. A right-button drag, or a left-button drag with Control held,
 * turns it, and the mouse wheel zooms; with allowUpDownZoom, a mostly vertical right drag zooms
 * instead. Input only moves the target angles and distance, and each frame the real values ease
 * toward them before the camera is placed behind the pivot. A right-button gesture counts as a
 * camera drag after 20 pixels of movement, and handledTheMouseInput stays true until 0.3 s after
 * release, so other code can read whether the gesture was a drag rather than a click.
 */
using UnityEngine;

public class CameraOrbit : MonoBehaviour {
	public bool handledTheMouseInput
	{
		get
		{
			return handledTheMouseInput_;
		}
		private set
		{
			handledTheMouseInput_ = value;
		}
	}
	
	public Vector3 pivotOffset = Vector3.zero;
	public Transform target;
	public Transform pivot;
	public float distance = 10.0f;
	public float minDistance = 2f;
	public float maxDistance = 15f;
	public float zoomSpeed = 1f;
	private float x = 0.0f;
	private float y = 0.0f;
	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;
	public bool allowYTilt = true;
	public float yMinLimit = 30;
	public float yMaxLimit = 80;
	public enum OnObstacleAction{
		DoNothing,
		MoveCamFront,
		HideObject	
	};
	public OnObstacleAction onObstacleAction;
	public string collisionMeshTag;
	public LayerMask colliderMask;
	public Material objectHideMaterial;
	public bool allowUpDownZoom = false;
	
	private float xVelocity = 1.0f;
	private float yVelocity = 1.0f;
	private float zoomVelocity = 1.0f;
	private bool handledTheMouseInput_;
	private float targetX, targetY;
	private float targetDistance;
	private float scroll;
	private bool wasZooming;
	private Vector3 dragStart = Vector3.zero;
	private int inputDetection = 0;		// 0=none, 1=tracking, 2=confirmed drag, 3=ending
	private float timer = 0f;
	private void Start () {
		handledTheMouseInput_ = false;
		Vector3 angles = transform.eulerAngles;
		// Euler(y, x, 0) below takes the pitch from y and the yaw from x.
		targetX = x = angles.y;
		targetY = y = Util.ClampAngle (angles.x, yMinLimit, yMaxLimit);
		targetDistance = distance;
		if(rigidbody)
			rigidbody.freezeRotation = true;
	}
	private void Update () {
		if (pivot)
		{
			//detect if it's a camera rotation drag, or a UI action
			if(Input.GetMouseButtonUp(1) || !Input.GetMouseButton(1))		// gesture ended for sure
			{
				// Starts the 0.3 s grace period once per drag; the inputDetection check keeps it
				// from restarting every frame.
				if(handledTheMouseInput && inputDetection != 3)	// the camera was moving, the mouse is not dragging anymore
				{
					inputDetection = 3;
					timer = 0.3f;
				}
			}
			if(Input.GetMouseButtonDown(1))							// gesture is starting, ready to track until determined
			{
				dragStart = Input.mousePosition;
				inputDetection = 1;
			}
			if(inputDetection == 1)										// tracking to check if it's a drag
			{
				Vector3 p = Input.mousePosition;
				// Under 20 pixels from the press point, the gesture is still treated as a click.
				if((p - dragStart).magnitude >= 20f)					// drag detected
				{
					inputDetection = 2;
					handledTheMouseInput = true;
				}
			}
			if(inputDetection == 3)
			{
				timer -= Time.deltaTime;
				if(timer <= 0)
				{
					inputDetection = 0;
					handledTheMouseInput = false;
				}
			}


	
			wasZooming = false;
			if(allowUpDownZoom && Input.GetMouseButton(1))
			{
				if(Mathf.Abs(Input.GetAxis("Mouse Y")) > Mathf.Abs(Input.GetAxis("Mouse X")))
				{
					wasZooming = true;
					scroll = Input.GetAxis("Mouse Y");
					// Zooms by a fixed step on each frame the drag moves, whatever the size of the
					// movement.
					if(scroll > 0.0f)
						targetDistance -= zoomSpeed;
					else if(scroll < 0.0f)
						targetDistance += zoomSpeed;
				}
			}
			else
			{
				scroll = Input.GetAxis("Mouse ScrollWheel");
				// Each frame with wheel input moves four zoomSpeed steps, for example 4 units at
				// the default.
				if(scroll > 0.0f)
					targetDistance -= zoomSpeed*4;
				else if(scroll < 0.0f)
					targetDistance += zoomSpeed*4;
			}
	
			targetDistance = Mathf.Clamp(targetDistance, minDistance, maxDistance);

			// dragging the mouse rotates the camera around the pivot
			if(Input.GetMouseButton(1) || (Input.GetMouseButton(0) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))))
			{
				if(!wasZooming)
					targetX += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
				if (allowYTilt)
				{
					targetY -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
					targetY = Util.ClampAngle(targetY, yMinLimit, yMaxLimit);
				}
			}
		
			
			// smoothly transition to destination values
			x = Mathf.SmoothDampAngle(x, targetX, ref xVelocity, 0.3f);
			if (allowYTilt)
				y = Mathf.SmoothDampAngle(y, targetY, ref yVelocity, 0.3f);
			else
				y = targetY;
			// Euler takes pitch first, so y tilts the camera and x turns it around the pivot.
			Quaternion rotation = Quaternion.Euler(y, x, 0);
			distance = Mathf.SmoothDamp(distance, targetDistance, ref zoomVelocity, 0.5f);

			// At zero rotation and distance 10, the camera sits 10 units behind the pivot along
			// -z.
			Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + pivot.position + pivotOffset;
			
			transform.rotation = rotation;
			transform.position = position;

		}
	}

}
