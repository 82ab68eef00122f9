/*
 * Stops the attached particle emitter from emitting delay seconds after it starts.
 */
using System.Collections;
using UnityEngine;
 
public class StopEmitterTimed : MonoBehaviour
{
    public int delay = 1;
    IEnumerator Start ()
    {
        yield return new WaitForSeconds (delay);
        particleEmitter.emit = false;
    }
}
