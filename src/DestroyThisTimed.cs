/*
 * Destroys the attached game object destroyTime seconds after it starts.
 */
using UnityEngine;

public class DestroyThisTimed : MonoBehaviour 
{
	public float destroyTime = 5.0f;
	
	void Start () 
	{
		Destroy(gameObject, destroyTime);
	}
}
