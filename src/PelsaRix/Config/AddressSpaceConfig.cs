/*
 * Holds one routing entry of a rule: a wildcard pattern, matched against recipient addresses
 * without regard to case, and the address space that matching recipients are routed to. The value
 * "*" leaves a recipient's routing unchanged.
 */
using Newtonsoft.Json;
using System;

namespace PelsaRix.Config
{
    public class AddressSpaceConfig
    {
        private String recipientPattern_ = "";
        private String addressSpace_ = "";

        public AddressSpaceConfig(String recipientPattern, String addressSpace)
        {
            this.RecipientPattern = recipientPattern;
            this.AddressSpace = addressSpace;
        }

        public String RecipientPattern
        {
            get { return recipientPattern_; }
            set { recipientPattern_ = value; }
        }

        public String AddressSpace
        {
            get { return addressSpace_; }
            set { addressSpace_ = value; }
        }
    }
}
