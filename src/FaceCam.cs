/*
 * Each late update, turns the object to face against the camera's view, sharing its up.
 */
using UnityEngine;

public class FaceCam : MonoBehaviour
{
	public Camera cam;
	
	void Start ()
	{
		if(cam == null) cam = Camera.mainCamera;
	}
	
	void LateUpdate()
	{
		transform.LookAt(transform.position + cam.transform.rotation * Vector3.back, cam.transform.rotation * Vector3.up); 
	}
}
