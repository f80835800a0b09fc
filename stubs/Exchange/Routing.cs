// Stand-in for the mail server's routing-agent types (namespace
// Microsoft.Exchange.Data.Transport.Routing). The server that loads agents is not here: a host
// creates the agent through its factory and raises OnResolvedMessage itself.
namespace Microsoft.Exchange.Data.Transport.Routing
{
    public abstract class RoutingAgentFactory
    {
        public abstract RoutingAgent CreateAgent(SmtpServer server);
    }

    /// <summary>What raised the event; it carries nothing here.</summary>
    public class ResolvedMessageEventSource
    {
    }

    public class QueuedMessageEventArgs
    {
        public QueuedMessageEventArgs(MailItem mailItem)
        {
            MailItem = mailItem;
        }

        public MailItem MailItem { get; private set; }
    }

    public delegate void ResolvedMessageEventHandler(ResolvedMessageEventSource source, QueuedMessageEventArgs e);

    public abstract class RoutingAgent
    {
        /// <summary>Raised once the recipients of a message are resolved.</summary>
        protected event ResolvedMessageEventHandler OnResolvedMessage;

        /// <summary>The host's call: hands a resolved message to the agent's handlers.</summary>
        public void RaiseResolvedMessage(ResolvedMessageEventSource source, QueuedMessageEventArgs e)
        {
            ResolvedMessageEventHandler handler = OnResolvedMessage;
            if (handler != null)
            {
                handler(source, e);
            }
        }
    }
}
