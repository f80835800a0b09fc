using System.CodeDom.Compiler;

namespace IxvoVex.Properties
{
    [GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default
        {
            get {
				return defaultInstance;
			}
        }

        private static Settings defaultInstance = (global::IxvoVex.Properties.Settings.Synchronized(new global::IxvoVex.Properties.Settings()) as Settings);
    }
}
