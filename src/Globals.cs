/*
 * MonoBehaviour whose Start and Update both do nothing.
 */
using UnityEngine;

public class Globals : MonoBehaviour
{
    void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}
}
