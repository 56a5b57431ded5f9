using System;
using System.Collections.Specialized;

namespace CalvaZa.Common
{
	/// <summary>
	/// The keys of the UdfConfig section and their defaults, '#'-separated and matched by position.
	/// </summary>
	public sealed class ApplicationConfiguration
	{
		public const string AppConfigKeyList = "ConnectionString#IimsConnectionString#Jx001ConnectionString#Jx001LoginPage#EncryptKey#EncryptIV";

		public const string AppConfigDefaultValueList =
			"Data Source=(local);Initial Catalog=Security;Integrated Security=True#" +
			"Data Source=(local);Initial Catalog=Iims;Integrated Security=True#" +
			"Data Source=(local);Initial Catalog=Jx001;Integrated Security=True#" +
			"/Jx001/Login.aspx#" +
			"AQIDBAUGBwgJCgsMDQ4PEA==#" +
			"AAECAwQFBgc=";

		/// <summary>
		/// The section's value for the key, or the default where the section lacks it.
		/// </summary>
		public static string ReadSetting(NameValueCollection settings, string key, string defaultValue)
		{
			return settings[key] ?? defaultValue;
		}
	}
}
