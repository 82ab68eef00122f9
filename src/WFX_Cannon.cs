/*
 * Cannon attack. Play shows and plays the muzzle animation on the first mount point and starts a
 * 0.35 s timer, or 0.1 s in fast mode. When the timer expires, Update spawns the hit effect and
 * calls Done, which hides the animation.
 */
using UnityEngine;

public class WFX_Cannon : WeaponFX {
	public Animation fx;
	public GameObject hitFxFab;
	
	private float timer = 0f;

	public override void Start () {
		base.Start();
		fx.gameObject.SetActiveRecursively(false);
	}

	void Update () {
		if(timer > 0f) {
			timer -= Time.deltaTime;
			if(timer <= 0f) {
				timer = 0f;

				if(hitFxFab) {
					// The hit lands at a random spot within 0.2 in x and z around the target,
					// raised 0.1.
					Instantiate(hitFxFab, target.HitPosition + Util.RandomVector(new Vector3(-0.2f, 0.1f, -0.2f), new Vector3(0.2f, 0.1f, 0.2f)), Quaternion.identity);
				}
				Done();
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
		fx.Play();
		timer = Game.Instance.opt_fast_weaponfx == 0 ? 0.35f : 0.1f;
	}

	public override void Done() {
		base.Done();
		fx.gameObject.SetActiveRecursively(false);
	}
}
