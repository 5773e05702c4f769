/*
 * Stops a coroutine on the given MonoBehaviour, skipping null handles, so callers need no null
 * check.
 */
using UnityEngine;

public static class Extensions
{
    public static void StopCoroutineIfRunning(this Coroutine cr, MonoBehaviour caller)
    {
        if(cr != null)
            caller.StopCoroutine(cr);
    }
}
