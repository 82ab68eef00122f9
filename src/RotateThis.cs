/*
 * Spins the object every frame at the given degrees per second about each local axis.
 */
using UnityEngine;

public class RotateThis : MonoBehaviour
{
	public float rotationSpeedX = 90.0f;
	public float rotationSpeedY = 0.0f;
	public float rotationSpeedZ = 0.0f;
	
	Transform _tr;
	
	void Start()
	{
		_tr = transform;
	}
	
	void Update()
	{
		_tr.Rotate(new Vector3(rotationSpeedX, rotationSpeedY, rotationSpeedZ) * Time.deltaTime);
	}
}
