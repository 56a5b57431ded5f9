/*
 * Exposes a lazily created ResourceManager for the "My.Resources.Resources" resources in this
 * assembly, plus a culture value kept in a static field.
 */
using System.Diagnostics;

namespace My.Resources
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	public class Resources
	{
		
		private static System.Resources.ResourceManager resourceMan;
		
		private static System.Globalization.CultureInfo resourceCulture;
		
		/// <summary>
		/// The internal constructor means code outside this assembly cannot create instances; all
		/// members shown are static.
		/// </summary>
		internal Resources()
		{
		}

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				// Created on the first read and cached in resourceMan, so later reads return the
				// same instance.
				if ((object.ReferenceEquals(resourceMan, null)))
				{
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("My.Resources.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}
	}
}
