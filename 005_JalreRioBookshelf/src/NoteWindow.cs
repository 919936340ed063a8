using System;
using System.Windows;
using System.Windows.Controls;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Edits the note of one highlight; the text is stored when the window closes. Notes of
	/// subscribed highlights belong to their publisher and are shown read-only.
	/// </summary>
	public class NoteWindow : Window
	{
		public NoteWindow(MAnnotation inAnnotation)
		{
			fAnnotation = inAnnotation;
			Title = UIAssets.GetString("EditNote");
			Width = 360;
			Height = 240;
			fText = new TextBox
			{
				Text = inAnnotation.NoteText,
				AcceptsReturn = true,
				TextWrapping = TextWrapping.Wrap,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				IsReadOnly = inAnnotation.IsSubscribed
			};
			Content = fText;
			fStateInfo = new PersistState(this, "NoteWindow");
			Loaded += (s, e) => { ViewManager.CheckRenderMode(this); fText.Focus(); };
		}

		public MAnnotation Annotation { get { return fAnnotation; } }

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (!fText.IsReadOnly && fText.Text != fAnnotation.NoteText)
				fAnnotation.NoteText = fText.Text;
		}

		private readonly MAnnotation fAnnotation;
		private readonly TextBox fText;
		private PersistState fStateInfo;
	}
}
