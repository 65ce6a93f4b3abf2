using System.Threading.Tasks;
using DraveBex.Cutting;
using SkiaSharp;
using TalnoZo.Path;
using Xunit;
using static App.Tests.SceneTestShapes;

namespace App.Tests
{
    [Collection("mainscene")]
    public class CutJobTests
    {
        // As the send flow does: cut types per tool on the scene (action preview), then per tool with
        // data the scene's GPGL chunks go to the cutter through the job (working view).
        [Fact]
        public async Task CutJobFromSceneWithTwoShapesSendsGpglForEachTool()
        {
            var scene = DraveBex.App.mainscene;
            scene.Reset();
            scene.Shapes.AddChild(Rect(10, 10, 30, 30));
            scene.Shapes.AddChild(Rect(50, 60, 80, 90));
            var job = new CutJob("cutter-cameo4");
            job.SetDefaultMatForCutter();
            var media = job.MediaSpec.GetMediaRect(job.CuttingMat);
            for (int tool = 0; tool < 2; tool++)
            {
                scene.Shapes.SetSelections(false);
                scene.Shapes.Children[tool].Selected = true;
                scene.SetCutType(media, (uint)tool, SKMatrix.Identity, SCPathCutType.cut_edge_selection);
                Assert.Equal(CutJob.DefaultMaterialID, job.GetMaterial(tool).Id);
                job.GetAction(tool);
                job.GetTool(tool);
            }

            var device = new RecordingDevice();
            for (int tool = 0; tool < 2; tool++)
            {
                Assert.True(scene.HasAnyCutData(tool));
                var data = scene.GetCutData(media, SKPoint.Empty, tool, job.GetIPT(tool), true);
                Assert.Equal(CutJobResult.Success, await job.StartCutJob(device, data, scene.GetStartPoint, tool, false));
            }

            string gpgl = device.Received.ToString();
            int tool1 = gpgl.IndexOf("J1\u0003"), tool2 = gpgl.IndexOf("J2\u0003");
            Assert.True(tool1 >= 0 && tool2 > tool1);
            // 10 mm = 200 plotter units, y first
            Assert.InRange(gpgl.IndexOf("M200,200\u0003"), tool1, tool2);
            Assert.True(gpgl.IndexOf("M1200,1000\u0003") > tool2);
            Assert.Contains("D1800,1600\u0003", gpgl);
        }
    }
}
