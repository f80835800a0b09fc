// Does the mail server's part for the routing agent, and no more: builds one message from a file
// and the command line, raises OnResolvedMessage once, and prints what the agent did.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using PelsaRix;

static class RouteMessage
{
    const string Usage = "usage: RouteMessage <settings.json> <rules.json> <message.eml> <envelope-sender> <recipient>[=<P2 type>] ...";

    static int Main(string[] args)
    {
        if (args.Length < 5)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
        // The default paths are built with '\' separators next to the assembly; point both at the
        // given files before the first message.
        RouterSettings.GetInstance(args[0]);
        RouterRuleCache.GetInstanceForPath(args[1]);

        string[] recipients = new string[args.Length - 4];
        Array.Copy(args, 4, recipients, 0, recipients.Length);
        MailItem item = ReadMessage(File.ReadAllText(args[2]), args[3], recipients);

        RoutingAgent agent = new EARouterRoutingAgentFactory().CreateAgent(new SmtpServer());
        agent.RaiseResolvedMessage(new ResolvedMessageEventSource(), new QueuedMessageEventArgs(item));

        foreach (EnvelopeRecipient recipient in item.Recipients)
        {
            Console.WriteLine("{0}: {1}", recipient.Address,
                recipient.RoutingOverride == null ? "no routing override" : "routed to " + recipient.RoutingOverride);
        }
        foreach (Header header in item.Message.RootPart.Headers)
        {
            Console.WriteLine("{0}: {1}", header.Name, header.Value);
        }
        return 0;
    }

    /// <summary>
    /// Builds a mail item from the message's header block and the envelope; a recipient written
    /// as address=type carries that P2 type.
    /// </summary>
    internal static MailItem ReadMessage(string messageText, string envelopeSender, IEnumerable<string> recipients)
    {
        MimePart root = new MimePart();
        foreach (KeyValuePair<string, string> header in ReadHeaderBlock(messageText))
        {
            root.Headers.AppendChild(new AsciiTextHeader(header.Key, header.Value));
        }
        Header subject = root.Headers.FindFirst("Subject");
        EmailMessage message = new EmailMessage
        {
            RootPart = root,
            From = AddressOf(root.Headers.FindFirst("From")),
            Sender = AddressOf(root.Headers.FindFirst("Sender")),
            Subject = subject == null ? null : subject.Value
        };

        MailItem item = new MailItem(new RoutingAddress(envelopeSender), message);
        foreach (string recipient in recipients)
        {
            string[] parts = recipient.Split(new[] { '=' }, 2);
            EnvelopeRecipient envelopeRecipient = new EnvelopeRecipient(new RoutingAddress(parts[0]));
            if (parts.Length == 2)
            {
                envelopeRecipient.Properties["Microsoft.Exchange.Transport.RecipientP2Type"] = parts[1];
            }
            item.Recipients.Add(envelopeRecipient);
        }
        return item;
    }

    /// <summary>
    /// The headers up to the first empty line, in order, with folded lines joined.
    /// </summary>
    static List<KeyValuePair<string, string>> ReadHeaderBlock(string messageText)
    {
        List<string> lines = new List<string>();
        foreach (string line in messageText.Replace("\r\n", "\n").Split('\n'))
        {
            if (line.Length == 0)
            {
                break;
            }
            if ((line[0] == ' ' || line[0] == '\t') && lines.Count > 0)
            {
                lines[lines.Count - 1] += line;
                continue;
            }
            lines.Add(line);
        }

        List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        foreach (string line in lines)
        {
            int colon = line.IndexOf(':');
            if (colon > 0)
            {
                headers.Add(new KeyValuePair<string, string>(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim()));
            }
        }
        return headers;
    }

    /// <summary>
    /// The address inside &lt;&gt;, else the whole value; null when the header is absent.
    /// </summary>
    static EmailRecipient AddressOf(Header header)
    {
        if (header == null)
        {
            return null;
        }
        string value = header.Value;
        int open = value.IndexOf('<');
        int close = value.IndexOf('>', open + 1);
        if (open != -1 && close != -1)
        {
            value = value.Substring(open + 1, close - open - 1);
        }
        return new EmailRecipient(value.Trim());
    }
}
