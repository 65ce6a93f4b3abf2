/*
 * A Xamarin.Forms search bar that also runs its SearchCommand, with a null parameter, when it
 * loses focus or its text becomes empty.
 */
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
	public class SearchBarEx : SearchBar
	{
		public SearchBarEx() : base()
		{
			this.Unfocused += OnSearchUnfocused;
			this.TextChanged += OnSearchBarTextChanged;
		}

		private void OnSearchUnfocused(object sender, FocusEventArgs e)
		{
			if(this.SearchCommand != null && this.SearchCommand.CanExecute(null))
			{
				this.SearchCommand.Execute(null);
			}
		}

		private void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
		{
			// Null Text is skipped, and only a zero-length string runs the command, so typing
			// non-empty text never runs it here.
			if (this.SearchCommand != null && this.Text != null && this.Text.Length == 0 && this.SearchCommand.CanExecute(null))
			{
				this.SearchCommand.Execute(null);
			}
		}
	}
}
