using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace DraveBex.Views.Controls
{
    /// <summary>
    /// A list of options that is a flex layout and can bind to data.  Selected items have special style.
    /// </summary>
    public class FlexSelectionList : FlexLayout
    {
        /// <summary>
        /// The selected view/button.
        /// </summary>
        private View selectedButton;

        /// <summary>
        /// The selected view/button.
        /// </summary>
        private View SelectedView
        {
            get
            {
                return this.selectedButton;
            }

            set
            {
                // Skipping an unchanged view avoids replaying visual states. The previous view
                // leaves its state before the new one enters Selected.
                if (this.selectedButton != value)
                {
                    if (this.selectedButton != null)
                    {
                        // "Unselected" is a custom state name, so a child's visual state group
                        // needs a state with exactly this name to restyle.
                        VisualStateManager.GoToState(this.selectedButton, "Unselected");
                    }

                    if (value != null)
                    {
                        VisualStateManager.GoToState(value, VisualStateManager.CommonStates.Selected);
                    }

                    // The field changes only after both state transitions, so the old view is
                    // still reachable above.
                    this.selectedButton = value;
                }
            }
        }


        #region Bindable Properties

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource",
            typeof(IEnumerable<object>),
            typeof(FlexSelectionList),
            default(IEnumerable<object>),
            propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(FlexSelectionList),
            default(DataTemplate),
            BindingMode.OneWay,
            propertyChanged: OnTemplateChanged);

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            "SelectedItem",
            typeof(object),
            typeof(FlexSelectionList),
            default(object),
            BindingMode.TwoWay,
            propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(
            "SelectionChangedCommand",
            typeof(ICommand),
            typeof(FlexSelectionList),
            default(ICommand),
            BindingMode.OneWay);

        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(
            "SelectionChangedCommandParameterProperty",
            typeof(object),
            typeof(FlexSelectionList),
            default(object),
            BindingMode.OneWay);

        /// <summary>
        /// Used as an attached property on child views through GetIsSelectable/SetIsSelectable; its
        /// change handler wires up the click handling.
        /// </summary>
        public static readonly BindableProperty IsSelectableProperty = BindableProperty.Create(
            "IsSelectable",
            typeof(bool),
            typeof(FlexSelectionList),
            default(bool),
            BindingMode.OneWay,
            propertyChanged: OnIsSelectableChanged);

        #endregion


        /// <summary>
        /// Views that can be selected.
        /// </summary>
        private List<View> selectableViews = new List<View>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FlexSelectionList"/> class. 
        /// </summary>
        public FlexSelectionList()
        {
        }


        /// <summary>
        /// Bind the specified view to the ItemSource.
        /// </summary>
        /// <param name="view">Flex child to attempt to bind.</param>
        private void OnSelectableChildClick(View view)
        {
            // Children without a binding context are ignored, so they can never become selected.
            object context = view.BindingContext;
            if (context != null)
            {
                // The view is set before SelectedItem. When OnSelectedItemChanged runs, its
                // early-return guard already matches and the search is skipped.
                this.SelectedView = view;

                // This is a reference comparison. Clicking the already selected item neither
                // reassigns it nor runs the command.
                if (this.SelectedItem != context)
                {
                    this.SelectedItem = context;

                    // The command receives SelectionChangedCommandParameter, not the clicked item;
                    // CanExecute is checked with that same parameter.
                    if (this.SelectionChangedCommand != null && this.SelectionChangedCommand.CanExecute(this.SelectionChangedCommandParameter))
                    {
                        this.SelectionChangedCommand.Execute(this.SelectionChangedCommandParameter);
                    }
                }
            }
        }


        #region Bindable Property Accesors

        /// <summary>
        /// Gets or sets the template used to display each item.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Gets or sets the command executed when the selection changes.
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            get => (ICommand)GetValue(SelectionChangedCommandProperty);
            set => SetValue(SelectionChangedCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the parameter passed to the selection changed command.
        /// </summary>
        public object SelectionChangedCommandParameter
        {
            get => GetValue(SelectionChangedCommandParameterProperty);
            set => SetValue(SelectionChangedCommandParameterProperty, value);
        }

        /// <summary>
        /// Gets or sets the items source to which the list is boudn.
        /// </summary>
        public IEnumerable<object> ItemsSource
        {
            get => (IEnumerable<object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// Gets or sets the item expected to be selected. The item review is displayed based upon a template.
        /// </summary>
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Gets the is-selectable property value.
        /// </summary>
        /// <param name="bindable">Bindable item.</param>
        /// <returns>Returns the is-selectable property value.</returns>
        public static bool GetIsSelectable(BindableObject bindable)
        {
            return (bool)bindable.GetValue(IsSelectableProperty);
        }

        /// <summary>
        /// Sets the is-selectable property value.
        /// </summary>
        /// <param name="bindable">Bindable item.</param>
        /// <param name="value">The value to set.</param>
        public static void SetIsSelectable(BindableObject bindable, bool value)
        {
            bindable.SetValue(IsSelectableProperty, value);
        }

        #endregion


        #region Static Event Handlers

        /// <summary>
        /// Handles changes to the ItemsSource.
        /// </summary>
        /// <param name="view">View the property is bound to.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        private static void OnItemsSourceChanged(BindableObject view, object oldValue, object newValue)
        {
            var selectionList = (FlexSelectionList)view;

            var newValueAsEnumerable = (IEnumerable<object>)newValue;
            // A null source is passed through as well, which leaves BindableLayout with no items
            // to generate.
            BindableLayout.SetItemsSource(view, newValueAsEnumerable);

            if (newValueAsEnumerable != null)
            {
                // The current template is reapplied only when a source exists; a null ItemTemplate
                // here is passed as is.
                BindableLayout.SetItemTemplate(selectionList, selectionList.ItemTemplate);
            }
        }

        /// <summary>
        /// Handles changes to the ItemTemplate.
        /// </summary>
        /// <param name="view">View the property is bound to.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        private static void OnTemplateChanged(BindableObject view, object oldValue, object newValue)
        {
            var selectionList = (FlexSelectionList)view;

            // A null template is not forwarded, so the previously applied template stays in
            // effect.
            if (newValue is DataTemplate template)
            {
                BindableLayout.SetItemTemplate(selectionList, template);
            }
        }

        /// <summary>
        /// Handles changes to the SelectedItem.
        /// </summary>
        /// <param name="bindable">View the property is bound to.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var selectionControl = (FlexSelectionList)bindable;
            // A click has already selected a view whose context is this value, so there is nothing
            // left to do.
            if (selectionControl.selectedButton != null && selectionControl.selectedButton.BindingContext == newValue)
            {
                return;
            }

            // Without a source there are no generated children to match. The value is kept, but
            // the visuals stay unchanged.
            if (selectionControl.ItemsSource == null)
            {
                return;
            }

            if (newValue != null)
            {
                // The first child whose context Equals the value wins; later duplicates are never
                // styled as selected.
                foreach (var child in selectionControl.Children)
                {
                    if (newValue.Equals(child.BindingContext))
                    {
                        selectionControl.SelectedView = child;
                        return;
                    }
                }
            }

            // deselect as we have no matched.
            selectionControl.SelectedView = null;
        }

        /// <summary>
        /// Handles changes to the IsSelectable attached property.
        /// </summary>
        /// <param name="view">View the property is bound to.</param>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        private static void OnIsSelectableChanged(BindableObject view, object oldValue, object newValue)
        {
            // Currently the only hook into the child is if it is a button as this is the only way to handle selection at this time.  The logic could
            // be more complex here to suppor more than button, but that is outside the scope.
            if (view is Button isSelectableItem)
            {
                // The handler fires only when the value actually changes, so setting true twice
                // does not subscribe twice. Non-Button views are ignored.
                if ((bool)newValue)
                {
                    isSelectableItem.Clicked += Child_Clicked;
                }
                else
                {
                    isSelectableItem.Clicked -= Child_Clicked;
                }
            }
        }

        /// <summary>
        /// Handles a click on a selectable child.
        /// </summary>
        /// <param name="sender">Sending view.</param>
        /// <param name="e">Event arguments.</param>
        private static void Child_Clicked(object sender, System.EventArgs e)
        {
            // The cast holds because only Buttons are subscribed to this handler.
            var button = (Button)sender;
            // Only direct children count. A button nested inside another layout by the template
            // has a different parent, so its clicks change nothing.
            if (button.Parent is FlexSelectionList selectionControl)
            {
                selectionControl.OnSelectableChildClick(button);
            }
        }

        #endregion
    }
}
