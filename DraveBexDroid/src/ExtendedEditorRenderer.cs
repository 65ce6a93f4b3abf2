/*
 * Android renderer for ExtendedEditor that keeps the native edit control's selection and the
 * element's CursorPosition and SelectionLength in step. Cursor or selection-length changes on the
 * element are written into the native control, clamped to the text length. A Text change reads the
 * native selection back into the element. Base handling runs last for every property.
 */
using System;
using System.ComponentModel;
using Android.Content;
using DraveBex.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtendedEditor), typeof(DraveBex.Droid.ExtendedEditorRenderer))]

namespace DraveBex.Droid
{
    class ExtendedEditorRenderer: EditorRenderer
    {
        public ExtendedEditorRenderer(Context context) : base(context) { }

        // Fixing the selection of text https://stackoverflow.com/questions/37390060/xamarin-forms-entry-selected-text
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var customEditor = (ExtendedEditor)Element;

            if (e.PropertyName == "CursorPosition" && Control.Text != null)
            {
                Control.SetSelection(Math.Min(customEditor.CursorPosition, Control.Text.Length));
            }
            if (e.PropertyName == "SelectionLength" && Control.Text != null)
            {
                // Both ends are clamped. For example, cursor 2 with length 5 on four-character
                // text selects from 2 to 4.
                Control.SetSelection(Math.Min(customEditor.CursorPosition, Control.Text.Length),
                 Math.Min(customEditor.CursorPosition + customEditor.SelectionLength, Control.Text.Length));
            }
            if (e.PropertyName == "Text")
            {
                // After a text change, the native selection is copied back to the element as a
                // start and a length.
                customEditor.CursorPosition = Control.SelectionStart;
                customEditor.SelectionLength = Control.SelectionEnd - Control.SelectionStart;
            }
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
