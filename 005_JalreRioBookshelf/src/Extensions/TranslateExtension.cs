/*
 * A XAML markup extension that binds the target to the Value property of a TranslationData built
 * from Key, instead of handing back a fixed string.
 */
using System;
using System.Resources;
using System.Windows.Markup;
using System.Windows.Data;

using JalreRio.Bookshelf.Translate;

namespace JalreRio.Bookshelf.Extensions
{
	[MarkupExtensionReturnType(typeof(string))]
	public class TranslateExtension : MarkupExtension
	{
		public string Key { get; set; }

		public TranslateExtension()
		{
		}

		public TranslateExtension(string key)
		{
			this.Key = key;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			var b = new Binding("Value")
			{
				Source = new TranslationData(this.Key)
			};

			// Handing the work to the binding's own ProvideValue lets WPF attach the binding to
			// the target property.
			return b.ProvideValue(serviceProvider);
		}
	}
}
