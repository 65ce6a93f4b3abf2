/*
 * Lets the main scene survive an app state save and restore. Save serialises the scene with
 * SaveStudio3 and stores it as base64 under the "file" key. RestoreAsync reopens that data only
 * when the scene has no shapes, and it resets the scene if it is still empty afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DraveBex.Cloud;
using BRADETO.XamarinFormsUtils.AppState;
using TalnoZo.Text.FontManager;

namespace DraveBex.ViewModels.Controls;

public class SceneStateViewModel : IPersistentViewModel
{
    private readonly IImmutableElementsCache immutableElementsCache;
    public FontManager FontManager { get; }
    public TalnoZo.Path.SCUndoRedoManager UndoRedo { get; } = new ();

    public SceneStateViewModel(IImmutableElementsCache immutableElementsCache, FontManager fm)
    {
        this.immutableElementsCache = immutableElementsCache;
        this.FontManager = fm;
    }

    public async Task Save(IDictionary<string, string> bag)
    {
        try
        {
            // HACK: we only need the form, not the image
            using var stream = new MemoryStream();
            using var backgroundBitmap = new SkiaSharp.SKBitmap(100, 100);
            await App.mainscene.SaveStudio3(stream, backgroundBitmap);

            // Base64 turns the binary scene data into text so it fits the string bag.
            var fileString = Convert.ToBase64String(stream.ToArray());

            // IDictionary.Add throws if the key already exists, and that exception is swallowed by
            // the catch below.
            bag.Add("file", fileString);
        }
        catch (Exception ex)
        {
        }
    }

    public async Task RestoreAsync(IDictionary<string, string> bag)
    {
        // Restoring only into an empty scene keeps shapes that are already present from being
        // replaced.
        if (App.mainscene.Shapes.Children.Count == 0 && bag.TryGetValue("file", out var fileString))
        {
            App.mainscene.Reset();
            try
            {
                var stream = new MemoryStream(Convert.FromBase64String(fileString));
                await App.mainscene.OpenStudio3(stream);
            }
            catch (Exception ex)
            {
            }
        }

        // Resets the scene if no saved data was found or opening it produced no shapes.
        if (App.mainscene.Shapes.Children.Count == 0)
        {
            App.mainscene.Reset();
        }
    }
}
