using System;
using System.Linq;
using System.Net.Http;
using DraveBex.ViewModels;
using DraveBex.Views.Arrange;
using SkiaSharp;
using ValdaNex;
using Xunit;

namespace App.Tests
{
    // A design bought in the store, from the start: the buyer opens it from the library and its shapes reach Arrange's scene.
    public class StoreDesignTests : LibraryRun
    {
        [Fact]
        public void PurchasedDesign_OpensFromTheLibraryIntoTheScene()
        {
            Assert.True(new HttpClient().PostAsync($"{Cloud.Url}/admin/purchase?email={Uri.EscapeDataString(email)}&design=1001", null).Result.IsSuccessStatusCode);

            SignIn();
            Main(() => DraveBex.App.mainscene.Reset());

            // Insert from library, the Purchased filter, the design opened
            var library = OpenLibrary();
            Assert.Equal(new[] { "flower_card.studio3" }, Filter(library, "PurchasedDesigns"));
            var item = Main(() => library.Items.Single());
            Run(() => library.Open(item));

            Until(() => Shown is ArrangeView && !Arrange.IsMergingFiles && DraveBex.App.mainscene.Shapes.Children.Count == 1);
            Assert.Equal(new SKRect(10, 10, 40, 40), Main(() => DraveBex.App.mainscene.Shapes.Children[0].Path.Path.Bounds));
            Assert.NotNull(Main(() => ViewModelLocator.Resolve<ICloud>().Cache.Designs.GetAsync("1001")).Result);
        }
    }
}
