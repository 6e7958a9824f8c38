/*
 * Models a scheme-editor connection line between a source and a destination PointVM, with an
 * optional list of corner points that route the line between them. The constructor subscribes to
 * both endpoints' PointMoved events. While either end is a DragPointVM, or until both endpoints
 * have reported a move, the three corners are laid out from scratch; after that only the corner
 * next to the moved endpoint is nudged. Corner drags are re-balanced and clamped to a box 10 units
 * inside the endpoints. Changes are reported through LineChanged, Detach undoes the subscriptions,
 * and two small event-args classes carry the reported data.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using Configurator.Model;

namespace Renlenor.Controls.SchemeEditor
{
    public class LineVM : BaseVM<ConnectionLine>
    {
        
        #region Normal Properties

        /// <summary>
        /// Endpoints of the line; both are dereferenced without null checks by the handlers,
        /// CheckX/CheckY and Detach.
        /// </summary>
        PointVM src;
        PointVM dest;

        /// <summary>
        /// Re-entrancy guard for PathPointPositionChanged: while it is true, a nested call made
        /// while corners are being corrected returns at once.
        /// </summary>
        protected bool _alreadyChange = false;
        /// <summary>
        /// When true, the layout-from-scratch branch of EndPointPositionChanged leaves the corners
        /// untouched.
        /// </summary>
        private bool _isNewLine = false;
        /// <summary>
        /// Each flag is set by the first move event its endpoint raises in layout-from-scratch
        /// mode; once both are set and the line is not temporary, moves switch to incremental mode.
        /// </summary>
        private bool _isSrcInitialized = false;
        private bool _isDstInitialized = false;

        #endregion

        #region Constructors
        
        /// <summary>
        /// If doAttach is set, the line is registered with the endpoints via dest.Attach(src,
        /// this). Given pathPoints become CornerPointVM corners; without them PathPoints stays null
        /// and endpoint moves do nothing to the route.
        /// </summary>
        public LineVM(PointVM srcPoint, PointVM destPoint, bool doAttach = false, Point[] pathPoints = null) //конструктор для связей их файла
        {
            dest = destPoint;
            src = srcPoint;
            if (pathPoints != null)
                PathPoints = new ObservableCollection<PointVM>(pathPoints.Select(p => new CornerPointVM { Coordinates = p }));
            if (doAttach)
            {
                dest.Attach(src, this);
            }

            srcPoint.PointMoved += EndPointPositionChanged;
            destPoint.PointMoved += EndPointPositionChanged;

           
        }

        /// <summary>
        /// Requires at least three CornerPointVM entries whenever PathPoints is non-empty and the
        /// first branch runs. Example with src (100,50) and dest (300,200): corners become
        /// (200,60), (200,125) and (200,190), all on the mid X, 10 below the source and 10 above
        /// the destination.
        /// </summary>
        private void EndPointPositionChanged(object sender, PointMovedEventArgs e)
        {
            if (this.PathPoints != null && this.PathPoints.Count > 0)
            {
                if (IsTmpLine || !_isDstInitialized || !_isSrcInitialized)
                {
                    if (_isNewLine)
                        return;
                    var ppts = this.PathPoints.OfType<CornerPointVM>().ToList();
                    ppts[0].Coordinates = new Point((src.Coordinates.X + dest.Coordinates.X) / 2.0d, src.Coordinates.Y + 10);
                    ppts[0].UpdateVisualCoordinates();
                    ppts[1].Coordinates = new Point((src.Coordinates.X + dest.Coordinates.X) / 2.0d, (ppts[0].Coordinates.Y + dest.Coordinates.Y - 10) / 2.0d);
                    ppts[1].UpdateVisualCoordinates();
                    ppts[2].Coordinates = new Point((src.Coordinates.X + dest.Coordinates.X) / 2.0d, dest.Coordinates.Y - 10);
                    ppts[2].UpdateVisualCoordinates();
                    if (sender == src)
                        _isSrcInitialized = true;
                    if (sender == dest)
                    {
                        _isDstInitialized = true;
                        return;
                    }
                }
                else
                {
                    // Incremental mode: the +10 or -10 offset both selects which end moved and
                    // shifts the neighbouring corner past it. A sender that is neither endpoint
                    // leaves the offset at 0 and returns.
                    double dstYDelta = 0.0d;
                    var pathPointToProcess = this.PathPoints.OfType<CornerPointVM>().FirstOrDefault();
                    if (sender == src)
                    {
                        dstYDelta = 10.0d;
                        pathPointToProcess = this.PathPoints.OfType<CornerPointVM>().FirstOrDefault();
                    }
                    else if(sender == dest)
                    {
                        dstYDelta = -10.0d;
                        pathPointToProcess = this.PathPoints.OfType<CornerPointVM>().LastOrDefault();
                    }
                    if(dstYDelta == 0.0d || pathPointToProcess == null)
                        return;
                    double curY = pathPointToProcess.Coordinates.Y;
                    double curX = pathPointToProcess.Coordinates.X;
                    if(pathPointToProcess.Coordinates.Y != e.NewPosition.Y + dstYDelta)
                        curY = e.NewPosition.Y + dstYDelta;
                    // The source corner is only pushed right and the destination corner only
                    // pushed left, to at least 10 units beyond the endpoint. Example: source moves
                    // to X=150 while the first corner is at X=140, so the corner goes to 160; at
                    // X=200 it would stay.
                    if (dstYDelta > 0)
                    {
                        // Для точки на выходе
                        if (pathPointToProcess.Coordinates.X < e.NewPosition.X + dstYDelta)
                            curX = e.NewPosition.X + dstYDelta;
                    }
                    else
                    {
                        // Для точки на входе
                        if (pathPointToProcess.Coordinates.X > e.NewPosition.X + dstYDelta)
                            curX = e.NewPosition.X + dstYDelta;
                    }
                    // Points are written only when a value differs, avoiding needless visual
                    // updates; LineChanged is raised either way.
                    if (curY != pathPointToProcess.Coordinates.Y || curX != pathPointToProcess.Coordinates.X)
                    {
                        pathPointToProcess.Coordinates = new Point(curX, curY);
                        pathPointToProcess.UpdateVisualCoordinates();
                    }
                    this.RaiseLineChanged(sender as PointVM);
                }
            }
        }

        /// <summary>
        /// Keeps three corners consistent after one of them is dragged: the middle corner's Y is
        /// the average of the outer corners' Y, and each outer corner's X is the midpoint between
        /// the middle corner and the point 10 units inside its endpoint. Indexes PathPoints[0..2],
        /// so three entries are required.
        /// </summary>
        private void PathPointPositionChanged(object sender, PointMovedEventArgs e)
        {
            if (_alreadyChange) return;
            var dpVM = sender as HandlePointVM;    
            if (dpVM != null)
            {
                // Set before any Coordinates assignment so that moves raised by the corrections
                // below do not recurse into this handler.
                _alreadyChange = true;

                if (dpVM == this.PathPoints[0])
                {
                    // Первая точка перемещена - меняем координаты второй
                    dpVM.Coordinates = new Point((src.Coordinates.X + 10 + this.PathPoints[1].Coordinates.X) / 2.0d,
                        dpVM.Coordinates.Y);
                    CheckY(dpVM);
                    dpVM.UpdateVisualCoordinates();
                    this.PathPoints[1].Coordinates = new Point(this.PathPoints[1].Coordinates.X,
                        (this.PathPoints[0].Coordinates.Y + this.PathPoints[2].Coordinates.Y) / 2.0d);
                    CheckX(this.PathPoints[1]);
                    this.PathPoints[1].UpdateVisualCoordinates();
                }
                if (dpVM == this.PathPoints[1])
                {
                    // Вторая точка перемещена - меняем координаты первой и третьей
                    dpVM.Coordinates = new Point(dpVM.Coordinates.X,(this.PathPoints[0].Coordinates.Y + this.PathPoints[2].Coordinates.Y) / 2.0d);
                    CheckX(dpVM);
                    dpVM.UpdateVisualCoordinates();
                    this.PathPoints[0].Coordinates = new Point((src.Coordinates.X + 10 + this.PathPoints[1].Coordinates.X) / 2.0d,
                        this.PathPoints[0].Coordinates.Y);
                    CheckY(this.PathPoints[0]);
                    this.PathPoints[0].UpdateVisualCoordinates();
                    this.PathPoints[2].Coordinates = new Point((this.PathPoints[1].Coordinates.X + dest.Coordinates.X - 10) / 2.0d,
                        this.PathPoints[2].Coordinates.Y);
                    CheckY(this.PathPoints[2]);
                    this.PathPoints[2].UpdateVisualCoordinates();
                }
                if (dpVM == this.PathPoints[2])
                {
                    // Третья точка была перемещена - меняем координаты второй
                    dpVM.Coordinates = new Point((this.PathPoints[1].Coordinates.X + dest.Coordinates.X - 10) / 2.0d,
                        dpVM.Coordinates.Y);
                    CheckY(dpVM);
                    dpVM.UpdateVisualCoordinates();
                    this.PathPoints[1].Coordinates = new Point(this.PathPoints[1].Coordinates.X,
                        (this.PathPoints[0].Coordinates.Y + this.PathPoints[2].Coordinates.Y) / 2.0d);
                    CheckX(this.PathPoints[1]);
                    this.PathPoints[1].UpdateVisualCoordinates();
                }

                _alreadyChange = false;
            }
            // Runs even when the sender is not a HandlePointVM; RaiseLineChanged then gets null
            // and raises nothing.
            if (!IsTmpLine && _isDstInitialized && _isSrcInitialized)
                this.RaiseLineChanged(sender as PointVM);
        }

        /// <summary>
        /// Clamps X into the span between src.X+10 and dest.X-10, whichever is larger. Example:
        /// src.X=100, dest.X=300 gives [110,290], so X=400 becomes 290; with src.X=300, dest.X=100
        /// the span is [90,310].
        /// </summary>
        private void CheckX(PointVM pt)
        {
            var maxX = Math.Max(dest.Coordinates.X - 10, src.Coordinates.X + 10);
            if (pt.Coordinates.X > maxX)
                pt.Coordinates = new Point(maxX, pt.Coordinates.Y);

            var minX = Math.Min(dest.Coordinates.X - 10, src.Coordinates.X + 10);
            if (pt.Coordinates.X < minX)
                pt.Coordinates = new Point(minX, pt.Coordinates.Y);
        }

        /// <summary>
        /// Same clamp on Y, using src.Y+10 and dest.Y-10 as the bounds in either order.
        /// </summary>
        private void CheckY(PointVM pt)
        {
            var maxY = Math.Max(dest.Coordinates.Y - 10, src.Coordinates.Y + 10);
            if (pt.Coordinates.Y > maxY)
                pt.Coordinates = new Point(pt.Coordinates.X, maxY);

            var minY = Math.Min(dest.Coordinates.Y - 10, src.Coordinates.Y + 10);
            if (pt.Coordinates.Y < minY)
                pt.Coordinates = new Point(pt.Coordinates.X, minY);
        }

        /// <summary>
        /// A line with a DragPointVM at either end is still being drawn, so its corners are always
        /// recomputed from scratch and corner drags do not raise LineChanged.
        /// </summary>
        private bool IsTmpLine
        {
            get { return src is DragPointVM || dest is DragPointVM; }
        }

        #endregion

        #region Public members

        public PointVM SourcePoint
        {
            get { return src; }
        }

        public PointVM DestinationPoint
        {
            get { return dest; }
        }

        /// <summary>
        /// Either end missing counts as attachable; otherwise both points must accept each other.
        /// </summary>
        private Boolean CanAttach(PointVM s, PointVM d)
        {
            return s == null || d == null || (s.CanAttach(d) && d.CanAttach(s));
        }

        /// <summary>
        /// Detaches newleg from oldLeg when oldLeg exists, then clears the caller's variable
        /// through the ref parameter in every case.
        /// </summary>
        private void DetachInternal(PointVM oldLeg, ref PointVM newleg)
        {
            if (oldLeg != null)
                oldLeg.Detach(newleg);

            newleg = null;
        }

        /// <summary>
        /// Throws ArgumentException when p is neither end, so callers must pass one of this line's
        /// own endpoints.
        /// </summary>
        public PointVM GetOtherSidePoint(PointVM p)
        {
            if (this.SourcePoint == p)
                return this.DestinationPoint;
            else if (this.DestinationPoint == p)
                return this.SourcePoint;
            else throw new ArgumentException("This line is not connected to " + p.ToStringNullSafe("<null>"));
        }

        /// <summary>
        /// Unsubscribes first, so later endpoint moves no longer reach this line, then detaches the
        /// endpoints and drops the corner list, which makes both position handlers return early.
        /// </summary>
        internal void Detach()
        {
            src.PointMoved -= EndPointPositionChanged;
            dest.PointMoved -= EndPointPositionChanged;
            if (DestinationPoint != null)
                DestinationPoint.Detach(SourcePoint);

            if (PathPoints != null)
            {
                PathPoints.Clear();
                PathPoints = null;
            }
        }

        public Color? InitSourceColor { get; set; }
        public Color? InitDestinationColor { get; set; }

        /// <summary>
        /// Null when the line was built without path points; the position handlers treat null and
        /// empty the same.
        /// </summary>
        public ObservableCollection<PointVM> PathPoints { get; set; }

        // ------------------------------------------------------------------------------
        // Событие: перемещение связи
        // ------------------------------------------------------------------------------
        #region Событие: перемещение связи

        /// <summary>
        /// Событие перемещения связи
        /// 
        /// Вызывается через RaiseLineChanged(point)
        /// с точкой, ассоциированной с изменением,
        /// и её координатами.
        /// </summary>
        public event EventHandler<LineChangedEventArgs> LineChanged;

        /// <summary>
        /// A null point raises nothing. The handler is copied to a local so an unsubscribe between
        /// the check and the call cannot leave it null; the args hold the point's Coordinates at
        /// raise time.
        /// </summary>
        private void RaiseLineChanged(PointVM point)
        {
            if (point != null)
            {
                var handler = this.LineChanged;
                if (handler != null)
                    handler(
                        this,
                        new LineChangedEventArgs(
                            point,
                            point.Coordinates));
            }
        }
        #endregion

        /// <summary>
        /// Lets the view forward a right-button release on the line to LineMouseRightButtonUp
        /// subscribers, with this line as the sender.
        /// </summary>
        public void NotifyMouseRightButtonUp(MouseButtonEventArgs e)
        {
            this.RaiseLineMouseRightButtonUp(e);
        }

        public event EventHandler<MouseButtonEventArgs> LineMouseRightButtonUp;

        private void RaiseLineMouseRightButtonUp(MouseButtonEventArgs args)
        {
            var handler = this.LineMouseRightButtonUp;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Builds a "source -&gt; destination" label: a ConnectionPointVM shows its FB name and its
        /// own name joined by a dot, a DragPointVM shows the temporary-point text, and anything
        /// else shows the unknown-point text.
        /// </summary>
        public string LineString
        {
            get
            {
                string srcString;
                if (this.SourcePoint is DragPointVM)
                    srcString = "Временная точка";
                else if (this.SourcePoint is ConnectionPointVM)
                {
                    var cp = this.SourcePoint as ConnectionPointVM;
                    srcString = cp.FB.Name + "." + cp.Name;
                }
                else
                    srcString = "Неизвестная точка";
                string dstString;
                if (this.DestinationPoint is DragPointVM)
                    dstString = "Временная точка";
                else if (this.DestinationPoint is ConnectionPointVM)
                {
                    var cp = this.DestinationPoint as ConnectionPointVM;
                    dstString = cp.FB.Name + "." + cp.Name;
                }
                else
                    dstString = "Неизвестная точка";
                return srcString + " -> " + dstString;
            }

        }
        #endregion
    }

#region PointChanged

    /// <summary>
    /// Carries the endpoint or corner tied to a line change, plus its coordinates copied at the
    /// moment the event was raised, since Point is a value type.
    /// </summary>
    public class LineChangedEventArgs : EventArgs
    {
        public PointVM point;
        public Point coordinates;

        public LineChangedEventArgs(PointVM point, Point coordinates)
        {
            this.point = point;
            this.coordinates = coordinates;
        }
    }
#endregion

    /// <summary>
    /// PropertyChangedEventArgs that also carries the previous and the new value as plain objects,
    /// fixed at construction and exposed read-only.
    /// </summary>
    public class PropertyOldValueChanged : PropertyChangedEventArgs
    {
        private object _oldValue;
        private object _newValue;

        public PropertyOldValueChanged(string propName, object oldValue, object newValue) : base(propName)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public object OldValue
        {
            get
            {
                return _oldValue;
            }
        }

        public object NewValue
        {
            get
            {
                return _newValue;
            }
        }
    }
}
