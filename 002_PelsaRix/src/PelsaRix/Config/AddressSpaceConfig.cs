namespace PelsaRix.Config
{
    /// <summary>
    /// Pairs a recipient wildcard pattern with an address space; both start empty rather than null,
    /// though the constructor stores whatever it is given.
    /// </summary>
    public class AddressSpaceConfig
    {
        private string _recipientPattern = "";
        private string _addressSpace = "";

        public AddressSpaceConfig(string recipientPattern, string addressSpace)
        {
            RecipientPattern = recipientPattern;
            AddressSpace = addressSpace;
        }

        public string RecipientPattern
        {
            get { return _recipientPattern; }
            set { _recipientPattern = value; }
        }
        public string AddressSpace
        {
            get { return _addressSpace; }
            set { _addressSpace = value; }
        }
    }
}
