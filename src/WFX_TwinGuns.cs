/*
 * Twin-gun attack. Init parents one muzzle animation to each of the first two mount points. Play
 * starts the first gun, and Update starts the second 0.03 s later. A timer of aniLength then ends
 * the effect through Done, which stops the sound, hides both guns and removes the hit effect.
 */
using UnityEngine;

public class WFX_TwinGuns : WeaponFX {
	public float aniLength = 1f;
	public Animation fx1;
	public Animation fx2;
	public GameObject hitFxFab;
	public AudioSource soundFx;
	
	private float delayedStart = 0f;
	private float timer = 0f;
	private GameObject hitFx;
	
	public override void Start () {
		if(Game.Instance.opt_fast_weaponfx != 0)
			aniLength = aniLength / 3f;
		base.Start();
		fx1.gameObject.SetActiveRecursively(false);
		fx2.gameObject.SetActiveRecursively(false);
	}

	void Update () {
		if(delayedStart > 0f) {
			delayedStart -= Time.deltaTime;
			if(delayedStart <= 0f) {
				delayedStart = 0f;
				fx2.gameObject.SetActiveRecursively(true);
				fx2.Play();
			}
		}
		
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
			fx1.transform.position = mountPoints[0].position;
			// Once any mount points are given, at least two are required.
			fx2.transform.position = mountPoints[1].position;
			fx1.transform.parent = mountPoints[0];
			fx2.transform.parent = mountPoints[1];
		}
	}
	
	public override void Play(Unit target) {
		base.Play(target);
		if(soundFx != null) {
			soundFx.Play();
		}
		fx1.gameObject.SetActiveRecursively(true);
		// The second gun stays hidden until delayedStart runs out in Update.
		fx2.gameObject.SetActiveRecursively(false);
		fx1.Play();
		delayedStart = 0.03f;
		
		timer = aniLength;
		
		if(hitFxFab) {
			hitFx = (GameObject)Instantiate(hitFxFab);
			var collider = target.transform.FindChild("collider").transform;
			hitFx.transform.position = target.HitPosition;
			// The randomizer bounds are half the collider child's scale on each side: a scale of
			// (2,1,4) gives -1..1, -0.5..0.5 and -2..2.
			hitFx.GetComponent<PositionRandomizer>().min = (-1f * collider.localScale / 2f);
			hitFx.GetComponent<PositionRandomizer>().max = (collider.localScale / 2f);
		}
	}

	public override void Done() {
		if(soundFx != null) {
			soundFx.Stop();
		}
		fx1.gameObject.SetActiveRecursively(false);
		fx2.gameObject.SetActiveRecursively(false);
		if(hitFx)
			Destroy(hitFx);
		base.Done();
	}
}
