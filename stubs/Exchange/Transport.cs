// Stand-in for the mail server's transport types (namespace Microsoft.Exchange.Data.Transport).
// The server is not here; these types carry a message and its envelope so the routing agent runs.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Exchange.Data.Transport
{
    /// <summary>The server that creates agents; it carries nothing here.</summary>
    public class SmtpServer
    {
    }

    public enum DeliveryMethod
    {
        Unknown,
        Smtp
    }

    /// <summary>An SMTP address as the envelope carries it.</summary>
    public struct RoutingAddress
    {
        private readonly string address;

        public RoutingAddress(string address)
        {
            this.address = address;
        }

        public override string ToString()
        {
            return address ?? string.Empty;
        }
    }

    /// <summary>The domain a recipient is routed to, in place of its own.</summary>
    public class RoutingDomain
    {
        private readonly string domain;

        public RoutingDomain(string domain)
        {
            this.domain = domain;
        }

        public override string ToString()
        {
            return domain;
        }
    }

    /// <summary>An address of the message's Sender or From header.</summary>
    public class EmailRecipient
    {
        public EmailRecipient(string smtpAddress)
        {
            SmtpAddress = smtpAddress;
        }

        public string SmtpAddress { get; private set; }
    }

    /// <summary>The message itself: its address headers, subject and root MIME part.</summary>
    public class EmailMessage
    {
        public EmailRecipient Sender { get; set; }

        public EmailRecipient From { get; set; }

        public string Subject { get; set; }

        public Mime.MimePart RootPart { get; set; }
    }

    public class EnvelopeRecipient
    {
        public EnvelopeRecipient(RoutingAddress address)
        {
            Address = address;
            OutboundDeliveryMethod = DeliveryMethod.Smtp;
            Properties = new Dictionary<string, object>();
        }

        public RoutingAddress Address { get; private set; }

        public DeliveryMethod OutboundDeliveryMethod { get; private set; }

        public IDictionary<string, object> Properties { get; private set; }

        /// <summary>The domain set by SetRoutingOverride, or null; the host routes by it.</summary>
        public RoutingDomain RoutingOverride { get; private set; }

        public void SetRoutingOverride(RoutingDomain domain)
        {
            RoutingOverride = domain;
        }
    }

    public class EnvelopeRecipientCollection : IEnumerable<EnvelopeRecipient>
    {
        private readonly List<EnvelopeRecipient> recipients = new List<EnvelopeRecipient>();

        public int Count
        {
            get { return recipients.Count; }
        }

        public EnvelopeRecipient this[int index]
        {
            get { return recipients[index]; }
        }

        public void Add(EnvelopeRecipient recipient)
        {
            recipients.Add(recipient);
        }

        public IEnumerator<EnvelopeRecipient> GetEnumerator()
        {
            return recipients.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A message in the queue with its envelope.</summary>
    public class MailItem
    {
        public MailItem(RoutingAddress fromAddress, EmailMessage message)
        {
            FromAddress = fromAddress;
            Message = message;
            InboundDeliveryMethod = DeliveryMethod.Smtp;
            Recipients = new EnvelopeRecipientCollection();
        }

        public RoutingAddress FromAddress { get; private set; }

        public DeliveryMethod InboundDeliveryMethod { get; private set; }

        public EmailMessage Message { get; private set; }

        public EnvelopeRecipientCollection Recipients { get; private set; }
    }
}
