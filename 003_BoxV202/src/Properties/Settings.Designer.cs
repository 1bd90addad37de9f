using System.CodeDom.Compiler;
using System.Configuration;

namespace BoxV2_02.Properties
{
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance;

		public static Settings Default
		{
			get
			{
				return Settings.defaultInstance;
			}
		}

		public Settings()
		{
		}

		static Settings()
		{
			defaultInstance = (Settings)(object)SettingsBase.Synchronized(new Settings());
		}
	}
}
