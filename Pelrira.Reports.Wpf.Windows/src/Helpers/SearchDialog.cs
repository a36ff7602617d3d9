/*
 * Dialog asking for search text: the box starts with the given text or a resource default, and on
 * load it is focused with its text selected so typing replaces it. Enter triggers the default find
 * button, which sets DialogResult to true and closes; Escape triggers cancel. SearchText reads the
 * box afterwards.
 */
using System.Windows;
using System.Windows.Controls;

using App.Resources;

namespace Helpers
{
	internal sealed class SearchDialog : Window
	{
		public string SearchText => input.Text;

		private readonly TextBox input = new TextBox
		{
			MinWidth = 280,
			Margin = new Thickness(12),
		};

		public SearchDialog(string search)
		{
			Title = ResourceStrings.Text214();
			SizeToContent = SizeToContent.WidthAndHeight;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			input.Text = search ?? ResourceStrings.Text3();
			var find = new Button { Content = ResourceStrings.Text215(), IsDefault = true, MinWidth = 88, Margin = new Thickness(6) };
			find.Click += (sender, e) =>
			{
				DialogResult = true;
				Close();
			};
			var cancel = new Button { Content = ResourceStrings.Text216(), IsCancel = true, MinWidth = 88, Margin = new Thickness(6) };
			Content = new StackPanel
			{
				Children =
				{
					input,
					new StackPanel
					{
						Orientation = Orientation.Horizontal,
						HorizontalAlignment = HorizontalAlignment.Right,
						Children = { find, cancel },
					},
				},
			};
			Loaded += (sender, e) =>
			{
				input.Focus();
				input.SelectAll();
			};
		}
	}
}
