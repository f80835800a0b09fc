// Stand-in for the mail server's MIME types (namespace Microsoft.Exchange.Data.Mime): a message
// part and its list of headers, in order.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Exchange.Data.Mime
{
    public abstract class Header
    {
        protected Header(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    public class AsciiTextHeader : Header
    {
        public AsciiTextHeader(string name, string value)
            : base(name, value)
        {
        }
    }

    public class HeaderList : IEnumerable<Header>
    {
        private readonly List<Header> headers = new List<Header>();

        /// <summary>The first header of that name, ignoring case, or null.</summary>
        public Header FindFirst(string name)
        {
            return headers.Find(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public void AppendChild(Header header)
        {
            headers.Add(header);
        }

        public IEnumerator<Header> GetEnumerator()
        {
            return headers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class MimePart
    {
        public MimePart()
        {
            Headers = new HeaderList();
        }

        public HeaderList Headers { get; private set; }
    }
}
