/*
 * Models a scheme point that lines attach to, with its coordinates and a table of lines keyed by
 * the opposite point. Attach stores the same LineVM on both points after both sides accept, and
 * subclasses can supply or substitute the line through AttachInternal. Detach removes both entries
 * and lets each side react through DetachInternal. A coordinate change raises PropertyChanged,
 * which ConnectionLine redraws on, and also PointMoved. Drag ends, corner points and corner
 * handles differ only in their Direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Renlenor.Arm.Display.Interfaces;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Точка схемы, к которой присоединяются линии связей
    /// </summary>
    public class PointVM : BaseVM<FrameworkElement>
    {
        /// <summary>
        /// Keys are PointVM, a DependencyObject, so lookups use reference identity.
        /// </summary>
        private readonly Dictionary<PointVM, LineVM> _lines = new Dictionary<PointVM, LineVM>();
        private Point _coordinates;

        public virtual Direction Direction { get; protected set; }

        /// <summary>
        /// Координаты точки на схеме
        /// </summary>
        public Point Coordinates
        {
            get { return _coordinates; }
            set
            {
                // Equal values raise nothing, which stops repeated layout updates from cascading.
                if (_coordinates != value)
                {
                    _coordinates = value;
                    Fire("Coordinates");
                    var handler = PointMoved;
                    if (handler != null)
                        handler(this, new PointMovedEventArgs(value));
                }
            }
        }

        public event EventHandler<PointMovedEventArgs> PointMoved;

        /// <summary>
        /// Переносит визуальный элемент точки в её координаты
        /// </summary>
        public void UpdateVisualCoordinates()
        {
            if (Visual != null)
            {
                // The visual's top-left corner is placed on the coordinates; it is not centred.
                Canvas.SetLeft(Visual, _coordinates.X);
                Canvas.SetTop(Visual, _coordinates.Y);
            }
        }

        public virtual bool CanAttach(PointVM pt)
        {
            return pt != null && pt != this;
        }

        /// <summary>
        /// Соединяет точки линией (новой, если line == null)
        /// </summary>
        public void Attach(PointVM pt, LineVM line)
        {
            // Both ends must accept. The base rule refuses null and the point itself.
            if (!CanAttach(pt) || !pt.CanAttach(this))
                return;
            // The caller's AttachInternal runs first and, when no line is given, creates one with
            // itself first. pt's AttachInternal then receives that line, so both table entries
            // hold the same instance.
            line = AttachInternal(pt, line);
            line = pt.AttachInternal(this, line);
            _lines[pt] = line;
            pt._lines[this] = line;
        }

        protected virtual LineVM AttachInternal(PointVM pt, LineVM line)
        {
            return line ?? new LineVM(this, pt);
        }

        public bool Detach(PointVM pt)
        {
            if (pt == null)
                return false;
            // Both entries are removed even if no line existed. pt's DetachInternal result is
            // ignored, and this point's result is returned.
            _lines.Remove(pt);
            pt._lines.Remove(this);
            pt.DetachInternal(this);
            return DetachInternal(pt);
        }

        protected virtual bool DetachInternal(PointVM pt)
        {
            return true;
        }

        public void DetachAll()
        {
            // The keys are copied because Detach changes the dictionary being enumerated.
            foreach (var pt in _lines.Keys.ToList())
                Detach(pt);
        }

        public LineVM GetLineTo(PointVM pt)
        {
            LineVM line;
            // A null or unconnected point gives null.
            return pt != null && _lines.TryGetValue(pt, out line) ? line : null;
        }

        internal virtual void MakeVisible()
        {
        }
    }

    public class PointMovedEventArgs : EventArgs
    {
        public PointMovedEventArgs(Point newPosition)
        {
            NewPosition = newPosition;
        }

        public Point NewPosition { get; private set; }
    }

    /// <summary>
    /// Свободный конец перетаскиваемой линии
    /// </summary>
    public class DragPointVM : PointVM
    {
        public DragPointVM()
        {
            Direction = Direction.Any;
        }
    }

    /// <summary>
    /// Точка излома линии
    /// </summary>
    public class CornerPointVM : PointVM
    {
        public CornerPointVM()
        {
            Direction = Direction.None;
        }
    }

    /// <summary>
    /// Перетаскиваемая точка излома линии
    /// </summary>
    public class HandlePointVM : CornerPointVM
    {
    }
}
