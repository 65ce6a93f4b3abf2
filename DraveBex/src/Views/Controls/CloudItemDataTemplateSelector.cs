/*
 * Chooses a template for each CloudItem in a list: folders get FolderTemplate, and every other
 * item gets ItemTemplate.
 */
using DraveBex.Models;
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    public class CloudItemDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ItemTemplate { get; set; }
        public DataTemplate FolderTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The direct cast throws if the list holds anything other than a CloudItem.
            var cloudItem = (CloudItem)item;

            if (cloudItem.IsFolder)
            {
                return FolderTemplate;
            }
            else
            {
                return ItemTemplate;
            }
        }
    }
}
