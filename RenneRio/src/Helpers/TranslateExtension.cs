using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenneRio.Helpers
{
	/// <summary>
	/// Gives the texts of Resources/AppResource: in XAML as {local:Translate Text=Key}, in code
	/// through ValueFromAppResource(key). A key that the resource lacks comes back as itself.
	/// </summary>
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		const string ResourceId = "RenneRio.Resources.AppResource";

		static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
			() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			return ValueFromAppResource(Text);
		}

		public string ValueFromAppResource(string key)
		{
			if (key == null)
				return "";
			return ResMgr.Value.GetString(key) ?? key;
		}
	}
}
