namespace CalvaZa.My {
	[System.Diagnostics.DebuggerNonUserCodeAttribute()][Microsoft.VisualBasic.HideModuleName()]
	internal sealed class MySettingsProperty {
		[System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]internal static CalvaZa.My.Settings Settings {
			get {
				return CalvaZa.My.Settings.Default;
			}
		}
	}
}

namespace CalvaZa.My {
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
		
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
		
		public static Settings Default {
			get {
				return defaultInstance;
			}
		}
	}
}
