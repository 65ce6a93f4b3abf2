/*
 * Gives pages a cleanup step: when a page is detached from its parent, a disposable binding
 * context is dropped and then disposed.
 */
using System;
using Xamarin.Forms;

namespace DraveBex.Views
{
    public class ContentPageView : ContentPage
    {
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (this.Parent == null)
            {
                if (this.BindingContext is IDisposable viewModel)
                {
                    // The context is cleared before disposing so bindings let go of the view model
                    // first.
                    this.BindingContext = null;
                    viewModel.Dispose();
                }
            }
        }
    }
}
