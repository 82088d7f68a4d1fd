using System;
using System.ServiceModel;

namespace Brimeto.Empower.Notifier
{
    /// <summary>
    /// WCF client to add Agent notification messages to the local notifier service
    /// </summary>
    public class AgentNotifier : IDisposable
    {
        public bool IsConnected;
        private IEmpowerAgentNotifierContract AgentNotifierContract;
        private ChannelFactory<IEmpowerAgentNotifierContract> ChannelFactory;
        private string AgentName;
        private int EventId;

        /// <summary>
        /// Create a new agent notifier
        /// </summary>
        /// <param name="AgentName">Name of the notification to be posted</param>
        /// <exception cref="ArgumentException">AgentName must not be empty</exception>
        public AgentNotifier(string AgentName)
        {
            // A null name passes this check; only the empty string is rejected.
            if (AgentName == string.Empty)
                throw new ArgumentException("AgentName must not be empty");

            this.AgentName = AgentName;
            Connect();
        }

        /// <summary>
        /// Clean up and close Service
        /// </summary>
        public void Dispose()
        {
            // Clear runs before Disconnect because it needs the open channel to remove this
            // agent's messages.
            Clear();
            Disconnect();
        }

        /// <summary>
        /// Add a message to the notifier's message box
        /// </summary>
        /// <param name="Message">text that provides information about the notification</param>
        /// <param name="GotoHub">passed on to the notifier service with the message</param>
        /// <returns>Unique Notifier EventId</returns>
        /// <exception cref="AgentNotifierException">Agent Notifier Service is unavailable</exception>
        public int Notify(string Message, bool GotoHub)
        {
            // The candidate id is built from the last accepted one, so a rejected or failed post
            // reuses the same number on the next call; ids start at 1.
            var eid = EventId + 1;
            // -1 is returned when not connected or when the service declines the message; EventId
            // then stays unchanged.
            int retEid = -1;
            if (IsConnected)
                try
                {
                    // The tag sent is the agent name with the number appended, e.g. "Backup" and 3
                    // give "Backup3"; Clear must build it the same way.
                    if (AgentNotifierContract.Notify($"{AgentName}{eid}", AgentName, Message, GotoHub))
                        retEid = EventId = eid;
                }
                catch (Exception)
                {
                    // After a failure the channel is dropped and IsConnected becomes false, so
                    // later calls return -1 or false without throwing.
                    CleanupChannels();
                    throw new AgentNotifierException("Agent Notifier Service is unavailable");                    
                }
            return retEid;
        }

        /// <summary>
        /// Clear a EventID or all messages from the notifier's message box
        /// </summary>
        /// <param name="EventID">optional - EventID to be cleared. 
        /// A parameter value of -1 for this argument indicates that all notifications should be cleared.</param>
        /// <returns>boolean indication of true if operation succeeded. </returns>
        /// <exception cref="AgentNotifierException">Agent Notifier Service is unavailable</exception>
        public bool Clear(int EventID = -1)
        {
            bool ret = false;
            if (IsConnected)
                try
                {
                    // -1 selects clearing every message in this agent's group by sending an empty
                    // tag.
                    if (EventID == -1)
                        ret = AgentNotifierContract.Clear("", AgentName);
                    else
                        ret = AgentNotifierContract.Clear($"{AgentName}{EventID}", AgentName);
                }
                catch (Exception)
                {
                    CleanupChannels();
                    throw new AgentNotifierException("Agent Notifier Service is unavailable");
                }
            return ret;
        }

        private bool Connect()
        {
            bool ret = false;
            try
            {
                // Creating the channel does not contact the service, so success here does not
                // prove it is reachable.
                NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                var address = new EndpointAddress(EmpowerAgentNotifierAuxiliary.ServerAddress);
                ChannelFactory = new ChannelFactory<IEmpowerAgentNotifierContract>(binding, address);
                AgentNotifierContract = ChannelFactory.CreateChannel();
                ret = true;
            }
            catch (Exception)
            {
            }
            IsConnected = ret;

            if (!IsConnected)
            {
                CleanupChannels();
            }

            return ret;
        }

        private bool Disconnect()
        {
            CleanupChannels();
            return true;
        }

        private void CleanupChannels()
        {
            if (this.AgentNotifierContract != null)
            {
                try
                {
                    ((IClientChannel)this.AgentNotifierContract).Close();
                    this.ChannelFactory.Close();
                }
                catch (Exception)
                {
                    ((IClientChannel)this.AgentNotifierContract).Abort();
                    this.ChannelFactory.Abort();
                }
                ((IDisposable)this.AgentNotifierContract).Dispose();
                this.AgentNotifierContract = null;
            }
            this.IsConnected = false;
        }
    }
}
