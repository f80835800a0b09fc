using System;
using System.Xml.Serialization;

using PelsaRix.Config;

namespace PelsaRix.Config
{
    /// <summary>
    /// Global router settings; the licence code starts empty and the log level starts at the enum's
    /// default value.
    /// </summary>
    public class GlobalConfig
    {

        private RouterLogLevel _loglevel;

        /// <summary>
        /// Gets or sets the level used to determine which messages
        /// the router agent should log.
        /// </summary>
        public RouterLogLevel LogLevel
        {
            get { return _loglevel; }
            set { _loglevel = value; }
        }

        /// <summary>
        /// Gets or sets the feature license code.
        /// </summary>
        /// <value>The feature license code.</value>
        public string LicenseCode {
            get { return featureLicenseCode; } 
            set { featureLicenseCode=value; } 
        }

        private String featureLicenseCode = string.Empty;
    }
}
