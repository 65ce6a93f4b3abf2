using System.Collections.Generic;
using System.Threading.Tasks;
using DraveBex.ViewModels.Controls;
using Xunit;
using static App.Tests.SceneTestShapes;

namespace App.Tests
{
    [Collection("mainscene")]
    public class SceneStateTests
    {
        // The app state keeps the design as a Studio3 file in the bag; restoring fills an empty scene only.
        [Fact]
        public async Task SavedSceneComesBackIntoAnEmptySceneOnly()
        {
            var scene = DraveBex.App.mainscene;
            scene.Reset();
            scene.Shapes.AddChild(Rect(10, 10, 30, 30));
            scene.Shapes.AddChild(Rect(50, 60, 80, 90));
            var state = new SceneStateViewModel(null, null);
            var bag = new Dictionary<string, string>();
            await state.Save(bag);

            scene.Reset();
            await state.RestoreAsync(bag);
            Assert.Equal(2, scene.Shapes.Children.Count);

            await state.RestoreAsync(bag);
            Assert.Equal(2, scene.Shapes.Children.Count);
        }
    }
}
