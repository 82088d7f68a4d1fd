/*
 * Holds the local named-pipe address and the service contract that AgentNotifier opens its channel
 * with and calls to post and clear messages.
 */
using System.ServiceModel;

namespace Brimeto.Empower.Notifier
{
    /// <summary>
    /// Values related to the Empower Agent Notifier.   
    /// </summary>
    internal class EmpowerAgentNotifierAuxiliary
    {
        internal const string ServerAddress = "net.pipe://localhost/brimeto/empower/notifier";
    }

    [ServiceContract(Namespace = "https://notifier.example")]
    interface IEmpowerAgentNotifierContract
    {
        /// <summary>
        /// Tag is the agent name followed by an event number, such as "Backup3"; Group is the agent
        /// name alone.
        /// </summary>
        [OperationContract]
        bool Notify(string Tag, string Group, string Message, bool GotoHub);

        /// <summary>
        /// AgentNotifier sends an empty Tag to clear all of the Group's messages.
        /// </summary>
        [OperationContract]
        bool Clear(string Tag, string Group);
    }
}
