/*
 * A text display control that can switch into an edit mode, holding its text, a format string and
 * its edit flags as dependency properties. Entering edit mode while editable saves the current
 * text. The edit-mode text box handlers then either commit, after CheckValue trims the text or
 * falls back to the saved copy, or cancel on Escape and restore it.
 */
using System;
using JalreRio.Bookshelf.Base.UIAutomation;
using System.Windows;
using System.Windows.Automation.Peers;

namespace JalreRio.Bookshelf.View
{
	public partial class EditableTextBlock
	{
		public EditableTextBlock()
		{
			InitializeComponent();
			this.Focusable = true;
			this.FocusVisualStyle = null;
		}

		public static readonly DependencyProperty TextProperty;
		public static readonly DependencyProperty IsEditableProperty;

		public static readonly DependencyProperty IsInEditModeProperty;

		public static readonly DependencyProperty TextFormatProperty;

		static EditableTextBlock()
		{
			TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));
			IsEditableProperty = DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));
			// WPF calls IsInEditModeChanged only when the stored value actually changes.
			IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, IsInEditModeChanged));
			TextFormatProperty = DependencyProperty.Register("TextFormat", typeof(string), typeof(EditableTextBlock), new PropertyMetadata("{0}"));
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public bool IsEditable
		{
			get { return (bool)GetValue(IsEditableProperty); }
			set { SetValue(IsEditableProperty, value); }
		}

		public bool IsInEditMode
		{
			get { return (bool)GetValue(IsInEditModeProperty); }
			set { SetValue(IsInEditModeProperty, value); }
		}

		private static void IsInEditModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			EditableTextBlock editableTextBlock = sender as EditableTextBlock;
			editableTextBlock.IsInEditModeChanged();
		}

		private void IsInEditModeChanged()
		{
			if (IsEditable && IsInEditMode)
			{
				// The saved copy is taken only when editing is allowed, and is what Escape and
				// CheckValue fall back to.
				fOldText = Text;
			}
		}

		public string TextFormat
		{
			get { return (string)GetValue(TextFormatProperty); }
			set
			{
				// An empty format becomes "{0}", so FormattedText then shows Text unchanged.
				if (value == "")
				{
					value = "{0}";
				}
				SetValue(TextFormatProperty, value);
			}
		}

		public string FormattedText
		{
			get
			{

				// For example, TextFormat "Title: {0}" with Text "Dune" gives "Title: Dune".
				return String.Format(TextFormat, Text);
			}
		}

		private string fOldText;

		#region Event Handlers for TextBox in Edit Mode from Control XAML

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.TextBox tB = sender as System.Windows.Controls.TextBox;
			tB.Focus();
			// Selecting all lets the first keystroke replace the whole text.
			tB.SelectAll();
		}

		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			CheckValue();
			IsInEditMode = false;
		}

		private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Return)
			{
				CheckValue();
				IsInEditMode = false;
				e.Handled = true;
			}
			else if (e.Key == System.Windows.Input.Key.Escape)
			{
				// Edit mode is left before the saved text is restored.
				IsInEditMode = false;
				Text = fOldText;
				e.Handled = true;
			}
		}

		private void CheckValue()
		{
			// With no saved text, no check is made and the text is kept as typed.
			if (String.IsNullOrEmpty(fOldText))
			{
				return;
			}
			// Blank or whitespace-only input such as "   " falls back to the saved text.
			if (String.IsNullOrEmpty(Text) || String.IsNullOrEmpty(Text.Trim()))
			{
				Text = fOldText;
				return;
			}
			// Surrounding spaces are removed, so "  Dune " becomes "Dune".
			if (Text.Equals(Text.Trim()) == false)
			{
				Text = Text.Trim();
			}
		}

		#endregion

		#region Accessibility

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new EditableTextBlockAutomationPeer(this);
		}

		#endregion
	}
}

namespace JalreRio.Bookshelf.Base.UIAutomation
{
	public class EditableTextBlockAutomationPeer : JalreRio.Bookshelf.View.ViewAutomationPeer
	{
		public EditableTextBlockAutomationPeer(JalreRio.Bookshelf.View.EditableTextBlock view) : base(view, "EditableTextBlock", AutomationControlType.Text, true) { }
	}
}
