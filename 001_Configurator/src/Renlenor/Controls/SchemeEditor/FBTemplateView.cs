/*
 * Builds the visual for one function-block model: a header with order and name, a description,
 * inputs docked left and outputs right, and a bordered variables list, all bound to the model as
 * DataContext. Rebuild recreates the leg rows from the model's lists and stores each row in its
 * leg's Visual. It runs at construction and again whenever one of the LegLists properties changes.
 * After every layout pass UpdateCoordinates measures those rows and writes each visible input and
 * output position in scheme coordinates, which connection lines are drawn to.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Configurator.ImportExport;
using Renlenor.Arm.Display.Interfaces;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Вид функционального блока: имя, входы слева, выходы справа, переменные внизу, значения ног.
    /// Координаты видимых входов и выходов (ConnectionPointVM.Coordinates) пишутся в системе схемы:
    /// TopLeft блока схемы плюс место ноги в блоке (входы - левый край, выходы - правый)
    /// </summary>
    public class FBTemplateView : Border
    {
        /// <summary>
        /// Property names that trigger a rebuild. Any one of them rebuilds all three panels.
        /// </summary>
        private static readonly string[] LegLists = { "Inputs", "Outputs", "Variables", "AllLegs" };

        private readonly StackPanel _inputs = new StackPanel();
        /// <summary>
        /// The left margin keeps outputs apart from inputs when the block is narrow.
        /// </summary>
        private readonly StackPanel _outputs = new StackPanel { Margin = new Thickness(12, 0, 0, 0) };
        private readonly StackPanel _variables = new StackPanel();

        public FBTemplateView(FBTemplateVM model)
        {
            Model = model;
            model.Visual = this;
            DataContext = model;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
            SetBinding(BackgroundProperty, "ColorBrush");

            var name = Text("Name", null);
            name.FontWeight = FontWeights.Bold;
            name.HorizontalAlignment = HorizontalAlignment.Center;
            name.SetBinding(TextBlock.ForegroundProperty, "TrackingState2Color");
            // The order number is shown with a trailing dot before the bold name.
            var header = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Children = { Text("Order", "{0}."), name } }; // порядок исполнения и имя
            var description = Text("Description", null);
            description.HorizontalAlignment = HorizontalAlignment.Center;
            description.SetBinding(VisibilityProperty, "DescriptionVisibility");

            // LastChildFill is off, so outputs stay docked at the right edge instead of filling
            // the middle.
            var legs = new DockPanel { LastChildFill = false };
            DockPanel.SetDock(_inputs, Dock.Left);
            DockPanel.SetDock(_outputs, Dock.Right);
            legs.Children.Add(_inputs);
            legs.Children.Add(_outputs);

            var variables = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0, 1, 0, 0), Child = _variables };
            Child = new StackPanel { Children = { header, description, legs, variables } };

            Rebuild();
            model.PropertyChanged += (s, e) => { if (LegLists.Contains(e.PropertyName)) Rebuild(); };
            // Runs after every layout pass, so coordinates follow moves and resizes. Values that
            // have not changed raise nothing, because PointVM.Coordinates only notifies on change.
            LayoutUpdated += (s, e) => UpdateCoordinates();
        }

        public FBTemplateVM Model { get; private set; }

        private void Rebuild()
        {
            Fill(_inputs, Model.Inputs, HorizontalAlignment.Left);
            Fill(_outputs, Model.Outputs, HorizontalAlignment.Right);
            Fill(_variables, Model.Variables, HorizontalAlignment.Left);
        }

        private static void Fill(Panel panel, IEnumerable<ConnectionPointVM> legs, HorizontalAlignment align)
        {
            // Old rows are discarded, and each leg gets a new row.
            panel.Children.Clear();
            foreach (var leg in legs)
            {
                var view = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = align, DataContext = leg, Margin = new Thickness(3, 1, 3, 1) };
                view.SetBinding(ToolTipProperty, "Description");
                // For right-aligned outputs the value comes first, so the name sits at the block's
                // right edge; inputs show name, default and then value.
                if (align == HorizontalAlignment.Right)
                    view.Children.Add(Text("CurrentValue", "[{0}] "));
                view.Children.Add(Text("Name", null));
                // Only inputs show a default value, and only while their DefValueVisibility allows
                // it.
                if (leg.Direction == Direction.In)
                {
                    var def = Text("DefaultValue2Str", " = {0}");
                    def.SetBinding(VisibilityProperty, "DefValueVisibility");
                    view.Children.Add(def);
                }
                if (align != HorizontalAlignment.Right)
                    view.Children.Add(Text("CurrentValue", " [{0}]"));
                // The stored row is what UpdateCoordinates measures later.
                leg.Visual = view;
                panel.Children.Add(view);
            }
        }

        private static TextBlock Text(string path, string format)
        {
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0) };
            text.SetBinding(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
            return text;
        }

        private void UpdateCoordinates()
        {
            // Models that are not scheme items, such as templates outside a scheme, get origin (0,
            // 0).
            var item = Model as SchemeItemVM;
            var origin = item != null ? item.TopLeft : new Point();
            foreach (var leg in Model.Inputs.Concat(Model.Outputs))
            {
                var view = leg.Visual;
                // Skips legs that have no row or whose row is no longer inside this view's tree.
                if (view == null || !IsAncestorOf(view))
                    continue;
                // Y is the vertical middle of the row, relative to the block.
                var y = view.TranslatePoint(new Point(0, view.ActualHeight / 2), this).Y;
                // Inputs get the left edge and all other directions the right edge: a block at
                // (100, 50), width 180, with an output row middle at 40 gives (280, 90).
                leg.Coordinates = new Point(origin.X + (leg.Direction == Direction.In ? 0 : ActualWidth), origin.Y + y);
            }
        }
    }
}
