using System.Linq;
using System.Windows.Input;
using DraveBex.Models;
using DraveBex.Views.Controls;
using DraveBex.Views.Send;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
    // The loading slides' cutter answers, run from the start with the simulated cutters.
    public class SendLoadingTests : SendRun
    {
        static void Tap(Button b) => Main(() => ((IButtonController)b).SendClicked());

        /// <summary>Swipes the carousel to the slide: the view it shows.</summary>
        static View Slide(MakeItView make, SendSlide slide) => OnMain(() =>
        {
            var carousel = make.FindByName<CarouselView>("carousel");
            carousel.Position = ((System.Collections.Generic.IList<SendSlide>)carousel.ItemsSource).IndexOf(slide);
            return ((IElementController)carousel).LogicalChildren.OfType<View>().Single(v => Equals(v.BindingContext, slide));
        });

        [Fact]
        public void MediaThicknessIsTheCutterAnswer_HeatPenPreheatBlocksSendAndThickness()
        {
            // A Curio 2 with a heat pen in tool 2 that has a shape to draw.
            var arrange = Start("CURIO 2|tools=2,8|thickness=45", "cutter-curio2", job: j => j.SetTool(1, "tooltype-heatpen"));
            Press(arrange, "Send");
            var settings = WaitTop<SettingsView>();
            Press(settings, "Continue");
            var preview = WaitTop<ActionPreView>();
            // The square goes to tool 2 (as the preview's tool 2 and a tap on the shape set it).
            Main(() => DraveBex.App.mainscene.Shapes.Children[0].ToolId = 1);
            Press(preview, "Connect");
            var cutters = Pick("CURIO 2");
            Until(() => Get<bool>(cutters, "IsConnected"));
            Click(system.Shown.Last(), "Continue");
            var make = WaitTop<MakeItView>();
            var vm = make.BindingContext;

            // The thickness slide's button: the cutter probes the media and its answer is shown.
            Assert.Contains(SendSlide.Curio2DetectThicknessButtons, Get<System.Collections.IList>(vm, "Slides").Cast<SendSlide>());
            var thickness = Slide(make, SendSlide.Curio2DetectThicknessButtons);
            var detect = Main(() => All(thickness).OfType<DetectMediaThicknessView>().Single());
            Tap(Main(() => All(detect).OfType<Button>().Single()));
            Until(() => Get<string>(detect.BindingContext, "MediaThickness") != "");
            Assert.Equal("\u0002AE0,0,0045\u0003", Get<string>(detect.BindingContext, "MediaThickness"));
            Assert.InRange(Received.IndexOf("TP0\u0003"), 0, Received.IndexOf("TP1\u0003"));

            // The heat pen's preheat: the pen is switched on and a 3 minute countdown runs; Send and the
            // thickness detection wait for it. Nothing lets the user end it sooner, nor does the cutter.
            Assert.False(Get<bool>(vm, "IsSendEnabled"));
            var tools = Get<object>(vm, "LoadToolsContext");
            var preheat = Main(() => All(Slide(make, SendSlide.Curio2MakeWithHeatpen)).OfType<Button>().First(b => b.Command == Get<ICommand>(tools, "StartPreheatCommand")));
            Tap(preheat);
            Until(() => Get<object>(tools, "PreheatButtonState").ToString() == "Heating" && Get<string>(tools, "Countdown").StartsWith("2 : 5"));
            Assert.True(Received.Contains("TS0,1\u0003"));
            Assert.False(Get<bool>(vm, "IsSendEnabled"));
            Assert.True(Get<bool>(detect.BindingContext, "IsOperationInProgress"));
            Assert.False(Main(() => preheat.IsEnabled));
        }
    }
}
