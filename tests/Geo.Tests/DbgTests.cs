using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DraveBex.Studio3;
using SkiaSharp;
using TalnoZo.File.Studio3;
using TalnoZo.Path;
using Xunit;
using Xunit.Abstractions;
namespace Geo.Tests {
public class DbgTests {
  ITestOutputHelper o; public DbgTests(ITestOutputHelper o){this.o=o;}
  async Task<List<SCShape>> RT(SCShape root) {
    var ms = new MemoryStream(); using var thumb = new SKBitmap(2,2);
    await new S3_StudioFile().WriteToBinaryStream(ms, ConverterSF2SC.ExportStudio3(root, false, SKMatrix.Identity), new(), thumb);
    ms.Position=0; var f = new S3_StudioFile(); await f.Open(ms);
    return ConverterSF2SC.ImportStudio3(f.GetScene(), null);
  }
  [Fact] public async Task Dbg() {
    var root = new SCShape();
    var a = new SCShape(new SCPath(SCPathCreate.Rect(new SKRect(10,20,30,50))), SKColors.Red, SKColors.Black, 0.5f);
    a.Paint.SetFillGradient(new List<SKColor>{SKColors.Red, SKColors.Blue}, new SKPoint(0,20), new SKPoint(0,50), SKMatrix.Identity);
    a.Paint.Stroke.DashPattern = new SCDashPattern(new float[]{2,1}, 0, 1);
    a.ShapeEffects.Add(new Dictionary<string,string>{{"Type","Hatch"},{"spacing","2"},{"theta","0"},{"sweep","0"}});
    root.AddChild(a);
    var s1 = await RT(root);
    var b = s1[0];
    o.WriteLine($"fill {b.Paint.Fill?.GetType().Name} {string.Join(",", (b.Paint.Fill as SCFillGradient)?.GradientColors ?? new())} dash {string.Join(",", b.Paint.Stroke?.DashPattern?.pattern ?? new float[0])} fx {string.Join(";", b.ShapeEffects.SelectMany(d=>d.Select(k=>k.Key+"="+k.Value)))} strokefill {b.Paint.Stroke?.HasStrokeFill}");
  }
}}
