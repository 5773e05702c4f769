// Stand-in for Mirror: NetworkIdentity, the component that makes an object networked: its netId,
// which side it runs on, its owner and observers, the start/stop callbacks of its NetworkBehaviours,
// and the SyncVar hooks (values compared each pump with those the object had when it was created).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    public class NetworkIdentity : MonoBehaviour
    {
        /// <summary>Every object spawned on this server, by netId.</summary>
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        public uint netId { get; internal set; }
        public bool isServer { get; internal set; }
        public bool isClient { get; internal set; }
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
        /// <summary>The ready connections that see this object, by connectionId.</summary>
        public Dictionary<int, NetworkConnection> observers = new Dictionary<int, NetworkConnection>();

        bool clientStarted;

        internal NetworkBehaviour[] NetworkBehaviours => GetComponentsInChildren<NetworkBehaviour>(true);

        // Runs after Instantiate has copied the prefab's values: those are the SyncVars' first values.
        void Awake() => TakeBaselines(true);

        void OnDestroy()
        {
            if (isServer && spawned.TryGetValue(netId, out NetworkIdentity known) && known == this)
                spawned.Remove(netId);
        }

        internal void TakeBaselines(bool again)
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
                if (again || behaviour.syncVarValues == null)
                    behaviour.syncVarValues = SyncVarHooks(behaviour.GetType()).Select(h => h.field.GetValue(behaviour)).ToArray();
        }

        void Each(Action<NetworkBehaviour> call, string what)
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                try { call(behaviour); }
                catch (Exception e) { Debug.LogError($"Exception in {what}: {e}"); }
            }
        }

        internal void StartServerSide() => Each(b => b.OnStartServer(), "OnStartServer");

        /// <summary>On a host: OnStartClient for every behaviour, then OnStartLocalPlayer for the host's player.</summary>
        internal void StartClientSide()
        {
            if (clientStarted) return;
            clientStarted = true;
            isClient = true;
            Each(b => b.OnStartClient(), "OnStartClient");
            if (isLocalPlayer) Each(b => b.OnStartLocalPlayer(), "OnStartLocalPlayer");
        }

        internal void Unspawn()
        {
            if (clientStarted) Each(b => b.OnStopClient(), "OnStopClient");
            if (isServer) Each(b => b.OnStopServer(), "OnStopServer");
            if (spawned.TryGetValue(netId, out NetworkIdentity known) && known == this)
                spawned.Remove(netId);
            if (connectionToClient != null && connectionToClient.identity == this)
                connectionToClient.identity = null;
            clientStarted = false;
        }

        // ---- SyncVar hooks

        internal struct Hook
        {
            public FieldInfo field;
            public MethodInfo method;
        }

        static readonly Dictionary<Type, Hook[]> hooksByType = new Dictionary<Type, Hook[]>();

        /// <summary>The [SyncVar(hook = ...)] fields of a behaviour type with their (old, new) methods.</summary>
        internal static Hook[] SyncVarHooks(Type type)
        {
            if (hooksByType.TryGetValue(type, out Hook[] hooks)) return hooks;
            List<Hook> list = new List<Hook>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(flags))
                {
                    SyncVarAttribute attr = field.GetCustomAttribute<SyncVarAttribute>();
                    if (attr == null || string.IsNullOrEmpty(attr.hook)) continue;
                    MethodInfo method = null;
                    for (Type m = t; m != null && method == null; m = m.BaseType)
                        method = m.GetMethod(attr.hook, flags, null, new[] { field.FieldType, field.FieldType }, null);
                    if (method == null)
                        Debug.LogError($"SyncVar hook {attr.hook} of {type.Name}.{field.Name} not found");
                    else
                        list.Add(new Hook { field = field, method = method });
                }
            }
            return hooksByType[type] = list.ToArray();
        }

        /// <summary>For each spawned object, calls hook(old, new) for every hooked SyncVar whose value
        /// differs from the last one seen. Forgets objects destroyed with Object.Destroy.</summary>
        internal static void RunSyncVarHooks()
        {
            foreach (KeyValuePair<uint, NetworkIdentity> entry in spawned.ToList())
            {
                NetworkIdentity identity = entry.Value;
                if (identity == null)
                {
                    spawned.Remove(entry.Key);
                    continue;
                }
                foreach (NetworkBehaviour behaviour in identity.NetworkBehaviours)
                {
                    if (behaviour == null || behaviour.syncVarValues == null) continue;
                    Hook[] hooks = SyncVarHooks(behaviour.GetType());
                    for (int i = 0; i < hooks.Length; i++)
                    {
                        object value = hooks[i].field.GetValue(behaviour);
                        object old = behaviour.syncVarValues[i];
                        if (Equals(old, value)) continue;
                        behaviour.syncVarValues[i] = value;
                        try { hooks[i].method.Invoke(behaviour, new[] { old, value }); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    }
                }
            }
        }
    }
}
