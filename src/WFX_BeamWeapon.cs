/*
 * Beam attack effect. Init parents it to the first mount point. Play stretches the beam to the
 * target's hit position, spawns a hit effect there and starts a timer. When the timer expires,
 * Update calls Done, which stops the sound and removes the hit effect.
 */
using UnityEngine;

public class WFX_BeamWeapon : WeaponFX {
	public float aniLength = 1f;
	public GameObject beam;
	public GameObject hitFxFab;
	public AudioSource soundFx;
	private float timer = 0f;
	private GameObject hitFx;

	public override void Start () {
		if(Game.Instance.opt_fast_weaponfx != 0)
			aniLength = aniLength / 3f;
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
		if(soundFx != null) {
			soundFx.pitch = 1;
			soundFx.Play();
			// The volume fades to zero over the same length as the timer.
			iTween.AudioTo(soundFx.gameObject, soundFx.volume, 0f, aniLength);
		}
		timer = aniLength;

		var scale = beam.transform.localScale;
		// The beam's z scale becomes the distance from this object to the hit position.
		scale.z = Vector3.Distance(gameObject.transform.position, target.HitPosition);
		beam.transform.localScale = scale;
		if(hitFxFab != null) {
			hitFx = (GameObject)Instantiate(hitFxFab, target.HitPosition, Quaternion.identity);
			hitFx.transform.LookAt(beam.transform);
		}
	}

	public override void Done() {
		if(soundFx != null) {
			soundFx.Stop();
		}
		if(hitFx)
			Destroy(hitFx);
		base.Done();
	}
}
