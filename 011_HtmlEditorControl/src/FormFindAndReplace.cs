/*
 * Searches nothing itself: each button calls a delegate from the caller, passing the box contents
 * and the match-case state at the moment of the click. Editing the find text calls the reset
 * delegate, so the caller can restart its search. The OK button closes with Cancel, the same
 * result as the Cancel button.
 */
using System;
using System.Windows.Forms;

namespace HtmlEditorControl
{
	/// <summary>
	/// Called on every change to the find text.
	/// </summary>
	public delegate void FindReplaceResetDelegate();
	public delegate void FindNextDelegate(string findText, bool matchCase);
	/// <summary>
	/// Replace-one and replace-all share this shape but are kept as separate types.
	/// </summary>
	public delegate void FindReplaceOneDelegate(string findText, string replaceText, bool matchCase);
	public delegate void FindReplaceAllDelegate(string findText, string replaceText, bool matchCase);

	/// <summary>
	/// Find and replace: a changed find text starts the search again from the top.
	/// </summary>
	public class FormFindAndReplace : DialogForm
	{
		private readonly TextBox findText;
		private readonly TextBox replaceText;
		private readonly CheckBox matchCase;

		public FormFindAndReplace(string selectedText, FindReplaceResetDelegate reset, FindNextDelegate findNext, FindReplaceOneDelegate replaceOne, FindReplaceAllDelegate replaceAll, bool replace)
			: base(replace ? "Replace" : "Find", DialogResult.Cancel)
		{
			findText = AddField("Find:", new TextBox { Text = selectedText });
			// Enabled only when the form opens in replace mode.
			replaceText = AddField("Replace with:", new TextBox { Enabled = replace });
			matchCase = AddField(string.Empty, new CheckBox { Text = "Match case" });
			findText.TextChanged += (sender, e) => reset();
			// The lambdas read the boxes when clicked, not when the form is built.
			AddField(string.Empty, Button("Find Next", () => findNext(findText.Text, matchCase.Checked)));
			AddField(string.Empty, Button("Replace", () => replaceOne(findText.Text, replaceText.Text, matchCase.Checked)));
			AddField(string.Empty, Button("Replace All", () => replaceAll(findText.Text, replaceText.Text, matchCase.Checked)));
		}

		/// <summary>
		/// Wraps an action as a button's Click handler.
		/// </summary>
		private static Button Button(string text, Action click)
		{
			var button = new Button { Text = text };
			button.Click += (sender, e) => click();
			return button;
		}
	}
}
