/*
 * Twin laser effect. Init parents it to the first mount point. Play stretches the beam's z scale
 * to the distance from this object to the target's collider child, and after aniLength, Update
 * calls Done.
 */
using UnityEngine;

public class WFX_TwinLasers : WeaponFX {
	public float aniLength = 1f;
	public GameObject beam;
	
	private float timer = 0f;

	public override void Start () {
		base.Start();
	}

	void Update () {
		if(timer > 0f) {
			timer -= Time.deltaTime;
			if(timer <= 0f) {
				timer = 0f;
				Done();
			}
		}
	}

	public override void Init(Transform[] mountPoints, OnFXDoneDelegate onDone) {
		base.Init(mountPoints, onDone);
		if(mountPoints.Length > 0) {
			transform.position = mountPoints[0].position;
			transform.parent = mountPoints[0];
		}
	}
	
	public override void Play(Unit target) {
		base.Play(target);
		timer = aniLength;
		// Play requires the target to have a child named "collider".
		var collider = target.transform.FindChild("collider").transform;
		var scale = beam.transform.localScale;
		scale.z = Vector3.Distance(gameObject.transform.position, collider.position);
		Debug.Log("Distance = " + scale.z);
		beam.transform.localScale = scale;
	}
}
