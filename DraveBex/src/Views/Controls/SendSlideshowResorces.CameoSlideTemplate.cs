/*
 * Builds in code the visual tree for one slide of CameoSlideTemplate: a picture row above a body
 * row that holds a numbered, translated title and a panel that depends on the slide. The slide's
 * BindingContext is a SendSlide value, which selects the image, the title key and the text key.
 * Tool names, blade depths and the cutter come through bindings that climb to the enclosing
 * ContentPage. Two nested selectors choose the panel, and every resource comes from Resource,
 * which throws on an unknown key.
 */
using System.Collections.Generic;
using DraveBex.Models;
using BRADETO.XamarinFormsUtils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DraveBex.Views.Controls
{
	public partial class SendSlideshowResorces : ResourceDictionary
	{
		// Cameo: both carriages, blade depth labels for adjustable tools.
		private sealed partial class CameoSlideTemplate
		{
			/// <summary>
			/// Searched in order for resources before the application dictionary. It may be null,
			/// and then Resource uses only the application resources.
			/// </summary>
			internal object[] parentValues;
			internal SendSlideshowResorces root;

			internal object LoadDataTemplate()
			{
				var slide = new Grid { StyleId = "slide", Margin = new Thickness(0, 16) };
				slide.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				slide.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var image = new Image { Margin = new Thickness(16) };
				image.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)Resource("ImageResource"), converterParameter: "make_{0}.png"));

				var imageFrame = new Frame
				{
					Style = (Style)Resource("ImageFrame"),
					Margin = new OnIdiom<Thickness> { Phone = new Thickness(16), Tablet = new Thickness(50, 0, 50, 0) },
					Content = image
				};
				Grid.SetRow(imageFrame, 0);
				slide.Children.Add(imageFrame);

				var body = new StackLayout();
				Grid.SetRow(body, 1);

				var header = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 20, 0, 0)
				};

				var number = new Label { FontSize = 30, TextColor = (Color)Resource("MidGrey") };
				// The source is the slide grid itself, so the path reads Position from whatever
				// hosts the grid, not from the SendSlide value. circledNumber turns that position
				// into the header digit.
				number.SetBinding(Label.TextProperty, new Binding("Parent.Position", converter: (IValueConverter)Resource("circledNumber"), source: slide));
				header.Children.Add(number);

				var title = new Label
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
					FontFamily = (string)Resource("RedHatDisplayBoldFontFamily")
				};
				title.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)Resource("Translate"), converterParameter: "Make_{0:G}_Title"));
				SetGreyText(title);
				header.Children.Add(title);
				body.Children.Add(header);

				var loadTools = new LoadToolsView();
				loadTools.SetBinding(BindableObject.BindingContextProperty, PageBinding("BindingContext.LoadToolsContext"));

				var toolLabels = new StackLayout { Margin = new Thickness(20, 10, 20, 0) };
				toolLabels.Children.Add(BladeDepthLabel(1));
				toolLabels.Children.Add(BladeDepthLabel(2));

				var summary = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					Margin = new Thickness(20, 10, 20, 0)
				};
				SetGreyText(summary);
				// Six values go to TranslateFormat: the slide value, both translated tool names,
				// both blade depths and the translated cutter. Every value except the first is
				// read from the page.
				summary.SetBinding(Label.TextProperty, new MultiBinding
				{
					Converter = (IMultiValueConverter)Resource("TranslateFormat"),
					ConverterParameter = "Make_{0:G}_Text",
					Bindings =
					{
						new Binding("."),
						PageBinding("BindingContext.Tool1Name", (IValueConverter)Resource("Translate")),
						PageBinding("BindingContext.Tool2Name", (IValueConverter)Resource("Translate")),
						PageBinding("BindingContext.BladeDepthTool1"),
						PageBinding("BindingContext.BladeDepthTool2"),
						PageBinding("BindingContext.Cutter", (IValueConverter)Resource("Translate"))
					}
				});

				// Inner choice: the AdjustBladeDepth slide shows the per-tool depth labels, and
				// any other slide shows the summary text.
				var adjustSelector = new ViewSelector { TrueView = toolLabels, FalseView = summary };
				adjustSelector.SetBinding(ViewSelector.IndexProperty, new Binding(".", converter: (IValueConverter)Resource("isEqualTo"), converterParameter: SendSlide.AdjustBladeDepth));

				// Outer choice, tested first: the LoadTools slide shows the tool loader, and
				// otherwise the decision falls to adjustSelector. A slide that matches neither
				// case therefore shows the summary.
				var toolSelector = new ViewSelector { TrueView = loadTools, FalseView = adjustSelector };
				toolSelector.SetBinding(ViewSelector.IndexProperty, new Binding(".", converter: (IValueConverter)Resource("isEqualTo"), converterParameter: SendSlide.LoadTools));
				body.Children.Add(toolSelector);

				slide.Children.Add(body);
				return slide;
			}

			/// <summary>
			/// Splices the tool number into the property paths. For example, tool = 2 shows the
			/// label only while IsTool2Adjustable is true, and formats Tool2Name with
			/// BladeDepthTool2.
			/// </summary>
			private Label BladeDepthLabel(int tool)
			{
				var label = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
				};
				// The label's own BindingContext becomes the page's LoadToolsContext, so the
				// IsVisible path resolves there. The text bindings use a relative source and still
				// read the page's BindingContext.
				label.SetBinding(BindableObject.BindingContextProperty, PageBinding("BindingContext.LoadToolsContext"));
				label.SetBinding(VisualElement.IsVisibleProperty, new Binding($"IsTool{tool}Adjustable"));
				SetGreyText(label);
				label.SetBinding(Label.TextProperty, new MultiBinding
				{
					Converter = (IMultiValueConverter)Resource("TranslateFormat"),
					ConverterParameter = "Make_AdjustBladeDepth_Text",
					Bindings =
					{
						PageBinding($"BindingContext.Tool{tool}Name", (IValueConverter)Resource("Translate")),
						PageBinding($"BindingContext.BladeDepthTool{tool}")
					}
				});
				return label;
			}

			private void SetGreyText(Label label)
			{
				// The first colour applies in the light theme and the second in the dark theme.
				label.SetAppThemeColor(Label.TextColorProperty, (Color)Resource("GreyText"), (Color)Resource("SilhouetteLightGrey"));
			}

			/// <summary>
			/// FindAncestor walks up to the nearest ContentPage, so these bindings ignore the
			/// element's own BindingContext and resolve only once the slide sits inside a page.
			/// </summary>
			private static Binding PageBinding(string path, IValueConverter converter = null)
			{
				return new Binding(path, converter: converter, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage)));
			}

			/// <summary>
			/// Returns the first match in parentValues, checking a ResourceDictionary directly and
			/// a VisualElement through its Resources, and then checks the application resources. A
			/// key found nowhere throws KeyNotFoundException, so one missing resource stops the
			/// whole template from loading.
			/// </summary>
			private object Resource(string key)
			{
				if (parentValues != null)
				{
					foreach (var value in parentValues)
					{
						if (value is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var found))
							return found;
						if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out found))
							return found;
					}
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
