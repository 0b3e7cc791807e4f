// Stand-in for the package (Netcode for GameObjects): RPC markers and parameters. An [Rpc] method is
// an ordinary method here: calling it runs it at once in this process, and the sender is the local client.
using System;

namespace Unity.Netcode
{
    public enum SendTo { Server, NotServer, Owner, NotOwner, Everyone, SpecifiedInParams }
    public enum RpcInvokePermission { Everyone, Owner }
    public enum RpcTargetUse { Temp }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo defaultTarget) { DefaultTarget = defaultTarget; }
        public SendTo DefaultTarget { get; }
        public RpcInvokePermission InvokePermission { get; set; }
    }

    /// <summary>Where an RPC goes; here every RPC runs in this process, so it holds nothing.</summary>
    public class BaseRpcTarget { }

    public sealed class RpcTarget
    {
        public BaseRpcTarget Single(ulong clientId, RpcTargetUse use) => new BaseRpcTarget();
    }

    public struct RpcReceiveParams
    {
        /// <summary>The call ran in this process, so the sender is the local client.</summary>
        public ulong SenderClientId => NetworkManager.Singleton != null ? NetworkManager.Singleton.LocalClientId : 0;
    }

    public struct RpcParams
    {
        public RpcReceiveParams Receive;
        public static implicit operator RpcParams(BaseRpcTarget target) => new RpcParams();
    }
}
