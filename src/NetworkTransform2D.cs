/*
 * Mirror network behaviour with no members, adding nothing beyond its base class.
 */
using Mirror;
using UnityEngine;

public class NetworkTransform2D : NetworkBehaviour
{
}
