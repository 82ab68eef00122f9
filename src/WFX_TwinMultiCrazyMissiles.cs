/*
 * Missile salvo. Play resets the count and starts a 0.1 s timer. Each time the timer expires,
 * Update launches one missile along a five-point iTween path to the target and restarts the timer
 * with fireDelay, until missileSpawnCount missiles are out. Each arrival spawns a hit effect,
 * destroys the missile and counts a hit, and Done runs when every missile has hit.
 */
using UnityEngine;

public class WFX_TwinMultiCrazyMissiles : WeaponFX {
	public int missileSpawnCount = 2;
	public GameObject missileFab;
	public GameObject[] hitFxFab; // index 0 = normal surface hit, index 1 = air surface
	public float fireDelay = 0.6f;
	public float missileSpeed = 1;
	public AudioSource soundFx;
	
	private int missileCount;
	private int missileHits;
	private float timer = 0f;
	
	public override void Start () {
		if(Game.Instance.opt_fast_weaponfx != 0)
			missileSpeed = missileSpeed * 3f;
		base.Start();
	}

	void Update () {
		if(timer > 0f) {
			timer -= Time.deltaTime;
			if(timer <= 0f) {
				// Even counts fire from mount point 0 and odd counts from 1, so the guns
				// alternate.
				var pos = mountPoints[missileCount % 2 == 0 ? 0 : 1].position;
				var pos1 = pos;
				var pos2 = pos + gameObject.transform.forward * 0.8f;
				// The path climbs to height 2 just ahead of the mount, then wobbles by up to 0.3
				// in x and z before heading to the target.
				pos2.y = 2f;
				var pos3 = pos2;
				pos3.x += Random.Range(-0.3f, 0.3f);
				pos3.z += Random.Range(-0.3f, 0.3f);
				var pos4 = pos2;
				pos4.x += Random.Range(-0.3f, 0.3f);
				pos4.z += Random.Range(-0.3f, 0.3f);
				var pos5 = target.HitPosition;
				var array = new Vector3[5];
				array[0] = pos1;
				array[1] = pos2;
				array[2] = pos3;
				array[3] = pos4;
				array[4] = pos5;
				if(soundFx != null) {
					soundFx.Play();
				}
				GameObject missile = (GameObject)Instantiate(missileFab, pos, Quaternion.identity);
				iTween.MoveTo(missile, iTween.Hash("speed", missileSpeed, "orienttopath", true, "path", array, "easetype", "linear", "oncomplete", "OnFXMissileReachedTarget", "oncompletetarget", gameObject, "oncompleteparams", missile));
				timer = fireDelay;
				missileCount++;
				// After the last launch the timer stops.
				if(missileCount >= missileSpawnCount) {
					timer = 0f;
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
		if(hitFxFab != null) {
			// One prefab spawns at the missile. With two, the target's type picks the prefab,
			// which spawns at the target's position.
			if(hitFxFab.Length == 1)
				Instantiate(hitFxFab[0], missile.transform.position, Quaternion.identity);
			else if(hitFxFab.Length == 2)
				Instantiate(hitFxFab[target.type == Game.UnitType.Flyer ? 1 : 0], target._tr.position, Quaternion.identity);
		}
		Destroy(missile, 0.1f);
		missileHits++;
		if(missileHits >= missileSpawnCount)
			Done();
	}
}
