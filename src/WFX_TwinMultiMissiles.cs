/*
 * Fires a volley of missiles from two mount points in turn, each flying a curved three-point path
 * to the target. Play resets the counters and arms a short timer. Update then launches one missile
 * every fireDelay until missileSpawnCount is reached. iTween calls OnFXMissileReachedTarget for
 * each missile; it spawns the hit effect and calls Done after the last hit.
 */
using UnityEngine;

public class WFX_TwinMultiMissiles : WeaponFX {
	public GameObject missileFab;
	public GameObject[] hitFxFab;
	public AudioSource soundFx;

	public int missileSpawnCount = 2;
	public float fireDelay = 0.6f;
	public float missileSpeed = 3;
	public float missileHeightGain = 0.3f;

	private int missileCount = 0;
	private int missileHits = 0;
	private float timer = 0;

	public override void Start()
	{		
		if(Game.Instance.opt_fast_weaponfx != 0) {
			// Only travel speed is tripled; fireDelay between launches is unchanged.
			missileSpeed = missileSpeed * 3;
		}
		
		base.Start();
	}
	
	void Update() {
		if(timer>0 && missileCount < missileSpawnCount) {
			timer = timer - Time.deltaTime;
			if(timer <= 0)
			{
				// Create missile
				Vector3 start = mountPoints[missileCount % 2 == 0 ? 0 : 1].position;

				Vector3[] p = new Vector3[3];
				float target_dist = Vector3.Distance(start, target.HitPosition);
				p[0] = start;
				// The control point is 1/2.3 of the way to the target and raised by
				// missileHeightGain, which makes the path arc upward.
				p[1] = Vector3.MoveTowards(start, target.HitPosition, target_dist / 2.3f);
				p[1].y += missileHeightGain;
				p[2] = target.HitPosition;

				// play sound
				if(soundFx != null) {
					soundFx.Play();
				}

				GameObject missileInstance = (GameObject)Instantiate(missileFab,start,Quaternion.identity);

				iTween.MoveTo(missileInstance, iTween.Hash("speed", missileSpeed, "orienttopath", true, "path", p, "easetype", "linear",
				                                           "oncomplete", "OnFXMissileReachedTarget", "oncompletetarget", gameObject, "oncompleteparams", missileInstance));

				timer = fireDelay;
				missileCount++;
				if(missileCount >= missileSpawnCount) {
					// A zero timer stops Update from launching until the next Play.
					timer = 0;
				}
			}
		}
	}
	
	public override void Play(Unit target) {
		base.Play(target);
		
		missileCount = 0;
		missileHits = 0;
		
		timer = 0.1f;
	}

	public void OnFXMissileReachedTarget(GameObject missile) {	
		if(hitFxFab!=null) {
			if(hitFxFab.Length == 1) {
				Instantiate(hitFxFab[0], missile.transform.position, Quaternion.identity);
			} else if(hitFxFab.Length == 2) {
				// With two hit prefabs, the second is used for impacts above 0.6 height; other
				// array lengths spawn nothing.
				if(missile.transform.position.y > 0.6f) {
					Instantiate(hitFxFab[1], missile.transform.position, Quaternion.identity);
				} else {
					Instantiate(hitFxFab[0], missile.transform.position, Quaternion.identity);
				}
			}
		}
		
		Destroy(missile, 0.1f);
		
		missileHits++;
		if(missileHits >= missileSpawnCount) {
			Done();
		}
	}

}
