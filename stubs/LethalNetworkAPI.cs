// Stand-in for the networking library mod LethalNetworkAPI: named network variables and messages,
// carried between the stand-in Netcode's peers in this one process. What another peer receives is
// a copy, as if it had crossed the wire.
using System;
using System.Linq;
using System.Text.Json;
using Unity.Netcode;

namespace LethalNetworkAPI
{
    public enum LNetworkVariableWritePerms
    {
        Server
    }

    public class LNetworkVariable<TData>
    {
        readonly string identifier;
        readonly LNetworkVariableWritePerms writePerms;
        readonly Action<TData, TData> onValueChanged;
        TData value;

        LNetworkVariable(string identifier, TData value, LNetworkVariableWritePerms writePerms, Action<TData, TData> onValueChanged)
        {
            this.identifier = identifier;
            this.value = value;
            this.writePerms = writePerms;
            this.onValueChanged = onValueChanged;

            NetworkManager.PeerStarted += () =>
            {
                IsInitialized = true;
                OnInitialized?.Invoke();
            };
        }

        public static LNetworkVariable<TData> Create(string identifier, TData defaultValue = default, LNetworkVariableWritePerms writePerms = LNetworkVariableWritePerms.Server, Action<TData, TData> onValueChanged = null) =>
            new(identifier, defaultValue, writePerms, onValueChanged);

        public bool IsInitialized { get; private set; }

        public event Action OnInitialized;

        // A permitted write reaches the change callback once for each peer, run as that peer.
        public TData Value
        {
            get => value;
            set
            {
                if (writePerms == LNetworkVariableWritePerms.Server && !NetworkManager.Singleton.IsServer)
                    throw new InvalidOperationException($"Only the server may write {identifier}.");

                TData oldValue = this.value;
                NetworkManager writer = NetworkManager.Singleton;
                this.value = value;

                foreach (NetworkManager peer in NetworkManager.Peers.ToList())
                    NetworkManager.RunAs(peer, () => onValueChanged?.Invoke(oldValue, peer == writer ? value : Wire.Copy(value)));
            }
        }
    }

    public class LNetworkMessage<TData>
    {
        readonly Action<TData, ulong> onServerReceived;

        LNetworkMessage(Action<TData, ulong> onServerReceived)
        {
            this.onServerReceived = onServerReceived;
        }

        public static LNetworkMessage<TData> Connect(string identifier, Action<TData, ulong> onServerReceived = null) =>
            new(onServerReceived);

        // The server's handler runs as the server, with the sender's client id.
        public void SendServer(TData data)
        {
            ulong sender = NetworkManager.Singleton.LocalClientId;
            NetworkManager server = NetworkManager.Peers.First(peer => peer.IsServer);

            NetworkManager.RunAs(server, () => onServerReceived?.Invoke(Wire.Copy(data), sender));
        }
    }

    static class Wire
    {
        static readonly JsonSerializerOptions options = new() { IncludeFields = true };

        public static TData Copy<TData>(TData data) =>
            JsonSerializer.Deserialize<TData>(JsonSerializer.Serialize(data, options), options);
    }
}
