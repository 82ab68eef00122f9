/*
 * Plasma attack. Play shows the muzzle effect, and after fireDelay, Update spawns a plasma ball at
 * the first mount point. iTween moves the ball to the target, and its completion callback,
 * OnFXPlasmaReachedTarget, spawns the hit effect and calls Done, which hides the muzzle effect.
 */
using UnityEngine;

public class WFX_PlasmaGun : WeaponFX {
	public GameObject fx;
	public GameObject plasmaFxFab;
	public GameObject hitFxFab;
	
	public float fireDelay = 1f;
	public float plasmaSpeed = 1;
	
	private float timer = 0f;
	private GameObject plasma;

	public override void Start () {
		base.Start();
		fx.gameObject.SetActiveRecursively(false);
	}

	void Update () {
		if(timer > 0f) {
			timer -= Time.deltaTime;
			if(timer <= 0f) {
				plasma = (GameObject)Instantiate(plasmaFxFab, mountPoints[0].position, Quaternion.identity);
				// The flight takes plasmaSpeed seconds whatever the distance, so a larger value
				// gives a slower shot. The callback name must match OnFXPlasmaReachedTarget.
				iTween.MoveTo(plasma, iTween.Hash("position", target.HitPosition, "time", plasmaSpeed, "easetype", "linear", "oncomplete", "OnFXPlasmaReachedTarget", "oncompletetarget", gameObject));
				
			}
		}
	}

	public override void Init(Transform[] mountPoints, OnFXDoneDelegate onDone) {
		base.Init(mountPoints, onDone);
		if(mountPoints.Length > 0) {
			fx.transform.position = mountPoints[0].position;
			fx.transform.parent = mountPoints[0];
		}
	}
	
	public override void Play(Unit target) {
		base.Play(target);
		fx.gameObject.SetActiveRecursively(true);
		timer = fireDelay;
	}

	public void OnFXPlasmaReachedTarget() {
		if(plasma)
			Destroy(plasma, 0.1f);
		Instantiate(hitFxFab, target.HitPosition, Quaternion.identity);
		Done();
	}
	
	public override void Done() {
		base.Done();
		fx.gameObject.SetActiveRecursively(false);
	}
}
