/*
 * Wraps a Material for display in a bindable list. It pairs the material with a display name given
 * at construction and a favorite flag that bindings can set and observe. Id, Category and
 * IsSupported are read from the wrapped material on every access.
 */
using DraveBex.Cutting;
using DraveBex.BluetoothLE;
using DraveBex.Models;
using Xamarin.Forms;
using DraveBex.Models.MatActTool;
using CommunityToolkit.Mvvm.ComponentModel;
using static DraveBex.Models.MatActTool.Material;
using CommunityToolkit.Mvvm.Input;
using DraveBex.Views.Send;

namespace DraveBex.ViewModels.Controls
{
    class MaterialViewModel : BindableObject
    {
        private readonly Material material;
        private static readonly MaterialSettings EmptySettings = new MaterialSettings();
        /// <summary>
        /// A bindable property, so bindings on IsFavorite are notified when it changes. It starts
        /// as false.
        /// </summary>
        public static readonly BindableProperty IsFavoriteProperty =
            BindableProperty.Create(
                propertyName: nameof(IsFavorite),
                returnType: typeof(bool),
                declaringType: typeof(MaterialViewModel),
                defaultValue: false);
        public bool IsFavorite
        {
            get { return (bool)GetValue(IsFavoriteProperty); }
            set { SetValue(IsFavoriteProperty, value); }
        }

        public string Id { get => material.Id; }
        public string Name { get; private set; }
        public string Category { get => material.Category; }
        public bool IsSupported { get => material.IsSupported; }
        public Material Material { get => material; }
        /// <summary>
        /// The name is stored apart from the material rather than read from it, so it can differ
        /// from anything the material holds.
        /// </summary>
        public MaterialViewModel(string name, Material material)
        {
            Name = name;
            this.material = material;
        }
    }
}
