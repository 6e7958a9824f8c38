/*
 * Draws a connection as a polyline from the line model's source point through its path points to
 * its destination. It is redrawn when the model raises LineChanged or when any of those points
 * changes its Coordinates. Each render resubscribes to the current point list, so path points
 * added or removed are tracked from the next render on. A right-button release is forwarded to the
 * model, which lets the editor open the line menu.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Линия связи: от выхода через точки излома ко входу, в координатах схемы (элемент кладётся в её начало)
    /// </summary>
    public class ConnectionLine : FrameworkElement
    {
        private bool _isSelected;
        private List<PointVM> _points = new List<PointVM>();

        public ConnectionLine(LineVM model)
        {
            Model = model;
            model.Visual = this;
            model.LineChanged += (s, e) => InvalidateVisual();
        }

        public LineVM Model { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Old subscriptions are dropped first, so a point is never subscribed twice across
            // renders.
            foreach (var p in _points)
                p.PropertyChanged -= PointChanged;
            // A null PathPoints gives only source and destination; two path points give four
            // points and three segments.
            _points = new[] { Model.SourcePoint }.Concat(Model.PathPoints ?? Enumerable.Empty<PointVM>()).Concat(new[] { Model.DestinationPoint }).ToList();
            foreach (var p in _points)
                p.PropertyChanged += PointChanged;

            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(_points[0].Coordinates, false, false);
                ctx.PolyLineTo(_points.Skip(1).Select(p => p.Coordinates).ToList(), true, true);
            }
            dc.DrawGeometry(null, new Pen(Brushes.Transparent, 7), geometry); // чтобы в линию было легко попасть мышью
            // Selected lines are drawn blue and 2 wide, others black and 1 wide, over the same
            // geometry.
            dc.DrawGeometry(null, new Pen(_isSelected ? Brushes.Blue : Brushes.Black, _isSelected ? 2 : 1), geometry);
        }

        private void PointChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Coordinates")
                InvalidateVisual();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            Model.NotifyMouseRightButtonUp(e);
        }
    }
}
