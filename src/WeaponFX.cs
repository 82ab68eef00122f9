/*
 * Base for weapon effects: the object starts inactive, Play stores the target and activates it,
 * and Done deactivates it, then calls the callback given to Init.
 */
using UnityEngine;

public class WeaponFX : MonoBehaviour {
	public delegate void OnFXDoneDelegate();

	protected Transform[] mountPoints;
	protected Unit target;
	
	protected OnFXDoneDelegate OnFXDone;

	public virtual void Start() {
		gameObject.SetActiveRecursively(false);
	}

	public virtual void Init(Transform[] mountPoints, OnFXDoneDelegate onDone) {
		this.mountPoints = mountPoints;
		this.OnFXDone = onDone;
	}

	public virtual void Play(Unit target) {
		this.target = target;
		gameObject.SetActiveRecursively(true);
	}
	
	public virtual void Done() {
		gameObject.SetActiveRecursively(false);
		
		if(OnFXDone!=null) {
			OnFXDone();
		}
	}
}
