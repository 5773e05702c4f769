// Stand-in for Mirror: NetworkBehaviour (a MonoBehaviour on a networked object) and NetworkAnimator.
// What a behaviour knows about the network is read from its NetworkIdentity.
using UnityEngine;

namespace Mirror
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>Seconds between syncs.</summary>
        public float syncInterval = 0.1f;

        // Last values of the hooked SyncVars, compared by NetworkIdentity each pump.
        internal object[] syncVarValues;

        public NetworkIdentity netIdentity
        {
            get
            {
                NetworkIdentity identity = GetComponent<NetworkIdentity>();
                return identity != null ? identity : GetComponentInParent<NetworkIdentity>();
            }
        }

        public bool isServer => netIdentity != null && netIdentity.isServer;
        public bool isClient => netIdentity != null && netIdentity.isClient;
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public NetworkConnectionToClient connectionToClient => netIdentity?.connectionToClient;

        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
        public virtual void OnStartLocalPlayer() { }
    }

    /// <summary>Forwards to the object's Animator (not synced).</summary>
    public class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;

        void Awake()
        {
            if (animator == null) animator = GetComponent<Animator>();
        }

        public void SetTrigger(string triggerName)
        {
            if (animator != null) animator.SetTrigger(triggerName);
        }
    }
}
