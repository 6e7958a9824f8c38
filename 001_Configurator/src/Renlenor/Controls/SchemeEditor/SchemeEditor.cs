/*
 * Builds the scheme editing control: a design toolbar, a debug toolbar, an address table, a
 * settings panel for the selected block, and a zoomable, scrollable display with a layer of line
 * views and a layer of block primitives. Attach subscribes to the model's FB and connection-line
 * collections and mirrors them into FbPrimitive and ConnectionLine elements, rebuilding everything
 * on Reset. Mouse handlers share the drag fields: a press on a leg starts a rubber-band line, a
 * press on a block starts a move, and the release either connects two legs or ends the move.
 * Compilation picks a compiler by controller type; debugging compiles for FB32 and then creates
 * the DebuggingVM that the debug buttons and value writes use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Configurator;
using Configurator.Enums;
using Configurator.FbCompiler;
using Configurator.HardWorks;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Configurator.MainControls;
using Configurator.MainControls.Controls;
using Configurator.MainControls.Dialogs;
using Configurator.Model.FB32;
using Configurator.NewModel;
using Configurator.Properties;
using Configurator.SchemeEditor;
using Configurator.SchemeEditor.VMs;
using Renlenor.Arm.Display;
using Renlenor.Arm.Display.Interfaces;
using Renlenor.Controls.FB.Converters;
using Renlenor.Interfaces.Silverlight.Client.Design;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Редактор схемы: ФБ и линии связей на дисплее, палитра шаблонов, команды схемы, компиляция и отладка
    /// </summary>
    public class SchemeEditor : DockPanel
    {
        /// <summary>
        /// Both layers are assigned to this canvas. The ScaleTransform is its LayoutTransform, so
        /// zooming changes its layout size and the scroll extent.
        /// </summary>
        private readonly Display _surface = new Display { Background = Brushes.White };
        /// <summary>
        /// The dashed rubber-band line of a connection drag is also added to this layer while the
        /// drag lasts.
        /// </summary>
        private readonly Layer _lines = new Layer("Связи");
        private readonly Layer _blocks = new Layer("ФБ");
        private readonly ScaleTransform _scale = new ScaleTransform();
        private readonly ScrollViewer _scroll = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly ComboBox _palette = new ComboBox { Width = 180, DisplayMemberPath = "Name" };
        /// <summary>
        /// Items are HistoryItem objects, shown by the name of their FB.
        /// </summary>
        private readonly ComboBox _history = new ComboBox { Width = 150, DisplayMemberPath = "FB.Name" };
        /// <summary>
        /// Filled by FillAddresses on the first toggle; starts collapsed.
        /// </summary>
        private readonly DockPanel _addresses = new DockPanel { Width = 450, Visibility = Visibility.Collapsed };
        /// <summary>
        /// Holds the panel built by FbSettings for the selected block, or nothing when no block is
        /// selected.
        /// </summary>
        private readonly Border _settings = new Border { MaxHeight = 280, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0, 1, 0, 0) };
        /// <summary>
        /// Guards Attach and Detach, since Attach runs from the constructor and again on every
        /// Loaded.
        /// </summary>
        private bool _attached;
        /// <summary>
        /// The selected block, which is also the target of the toolbar block commands through
        /// Selected.
        /// </summary>
        private FbPrimitive _selected;
        /// <summary>
        /// The block being moved, and the vector from its TopLeft to the press point. Both are set
        /// on press and cleared on release.
        /// </summary>
        private FbPrimitive _moving;
        private Vector _movingOffset;
        /// <summary>
        /// The leg where a connection drag began and the dashed line drawn from it. A non-null
        /// _connectLine means a connection drag is in progress.
        /// </summary>
        private ConnectionPointVM _connectFrom;
        private Line _connectLine;
        /// <summary>
        /// Assigned only by StartDebugging after the debugging dialog confirms. The debug buttons
        /// and WriteValue use it.
        /// </summary>
        private DebuggingVM _debug;

        public SchemeEditor(ISchemeVM model)
        {
            Model = model;

            var design = new StackPanel { Orientation = Orientation.Horizontal };
            // The palette is rebuilt on each opening, so templates added to App.FbTemplates since
            // the last opening are listed.
            _palette.DropDownOpened += (s, e) => FillPalette();
            design.Children.Add(_palette);
            design.Children.Add(ToolButton("Добавить ФБ", AddFb));
            // Block commands go through Selected and do nothing while no block is selected.
            design.Children.Add(ToolButton("Удалить ФБ", () => Selected(RemoveFb)));
            design.Children.Add(ToolButton("Дублировать ФБ", () => Selected(DuplicateFb)));
            design.Children.Add(ToolButton("Выше по порядку", () => Selected(fb => Model.MoveFbOrderUp(fb))));
            design.Children.Add(ToolButton("Ниже по порядку", () => Selected(fb => Model.MoveFbOrderDown(fb))));
            var descriptions = new CheckBox { Content = "Описания", IsChecked = Settings.Default.ShowDescriptions, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
            // The handler reads the checked state after the click and applies it to every loaded
            // scheme.
            descriptions.Click += (s, e) => ShowDescriptions(descriptions.IsChecked == true);
            design.Children.Add(descriptions);
            design.Children.Add(new TextBlock { Text = "История:", VerticalAlignment = VerticalAlignment.Center });
            _history.ItemsSource = Model.History;
            // Choosing an entry navigates and then clears the combo's selection (see GoToHistory).
            _history.SelectionChanged += (s, e) => GoToHistory();
            design.Children.Add(_history);
            design.Children.Add(ToolButton("Адреса", ToggleAddresses));
            design.Children.Add(ToolButton("Компилировать", Compile));
            design.Children.Add(ToolButton("Отладка", StartDebugging));
            // The visibility of the whole design toolbar follows the model's Debugging property
            // through this binding.
            design.SetBinding(VisibilityProperty, new Binding("Debugging") { Source = Model });

            var debug = new StackPanel { Orientation = Orientation.Horizontal };
            // Each debug button passes a DebuggingVM command constant to WrapPacket; the read
            // button passes null.
            debug.Children.Add(ToolButton("Прочитать значения", () => _debug.WrapPacket(null)));
            debug.Children.Add(ToolButton("Пуск", () => _debug.WrapPacket(DebuggingVM.Play)));
            debug.Children.Add(ToolButton("Пауза", () => _debug.WrapPacket(DebuggingVM.Pause)));
            debug.Children.Add(ToolButton("Стоп", () => _debug.WrapPacket(DebuggingVM.Stop)));
            debug.Children.Add(ToolButton("Один цикл", () => _debug.WrapPacket(DebuggingVM.OneRunConfig)));
            debug.Children.Add(ToolButton("Включить всё", () => _debug.WrapPacket(DebuggingVM.IncludeAll)));
            // Sends a READ service request whose payload is a single byte 1.
            debug.Children.Add(ToolButton("Состояние", () => _debug.SendCommand(EAction.READ, DebuggingVM.Service, new byte[] { 1 })));
            debug.Children.Add(ToolButton("Завершить отладку", () => Model.IsDebugging = false));
            debug.SetBinding(VisibilityProperty, new Binding("PanelDebugVisibility") { Source = Model });
            // The debug buttons are enabled only while the model's EnabledControls allows.
            debug.SetBinding(IsEnabledProperty, new Binding("EnabledControls") { Source = Model });

            // DockPanel docks in the order children are added: both toolbars stack at the top,
            // addresses go right, settings go bottom, and the scroll viewer, added last, fills the
            // rest because LastChildFill defaults to true.
            SetDock(design, Dock.Top);
            SetDock(debug, Dock.Top);
            SetDock(_addresses, Dock.Right);
            SetDock(_settings, Dock.Bottom);
            _settings.SetBinding(VisibilityProperty, new Binding("Debugging") { Source = Model }); // при отладке не редактируется
            Children.Add(design);
            Children.Add(debug);
            Children.Add(_addresses);
            Children.Add(_settings);

            // Layers are linked to the surface through their Display property, not through
            // Display.AddLayer.
            _lines.Display = _surface;
            _blocks.Display = _surface;
            // A LayoutTransform rather than a RenderTransform, so the scaled size reaches the
            // ScrollViewer and the scroll bars cover the zoomed surface.
            _surface.LayoutTransform = _scale;
            _surface.MouseLeftButtonDown += SurfaceMouseDown;
            _surface.MouseMove += SurfaceMouseMove;
            _surface.MouseLeftButtonUp += SurfaceMouseUp;
            // A right-button release on the surface opens the block menu. Line menus arrive
            // instead through Model.LineMouseRightButtonUp.
            _surface.MouseRightButtonUp += SurfaceMenu;
            // Uses the preview event, so Ctrl+wheel zoom is handled before the ScrollViewer
            // scrolls with the wheel.
            _scroll.PreviewMouseWheel += Zoom;
            _scroll.Content = _surface;
            Children.Add(_scroll);
            // Runs after every layout pass, so the surface grows as blocks move or change size.
            LayoutUpdated += (s, e) => FitSurface();

            // Attaching in the constructor fills the layers at once. The Loaded call does nothing
            // unless Unloaded detached in between.
            Attach();
            Loaded += (s, e) => Attach();
            Unloaded += (s, e) => Detach();
        }

        public ISchemeVM Model { get; private set; }

        #region Виды ФБ и связей

        private void Attach()
        {
            if (_attached)
                return;
            _attached = true;
            Model.FBs.CollectionChanged += FBsChanged;
            Model.ConnectionLines.CollectionChanged += LinesChanged;
            Model.LineMouseRightButtonUp += LineMenu;
            // Synthetic Reset events build the views from the current collections, which also
            // covers items added while detached.
            FBsChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            LinesChanged(null, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void Detach()
        {
            if (!_attached)
                return;
            _attached = false;
            // After detaching, the layers keep their children until the next Attach resets them.
            Model.FBs.CollectionChanged -= FBsChanged;
            Model.ConnectionLines.CollectionChanged -= LinesChanged;
            Model.LineMouseRightButtonUp -= LineMenu;
        }

        private void FBsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Selection is cleared first because every FbPrimitive is replaced, and the old
                // selected one would leave the surface.
                Select(null);
                _blocks.Children.Clear();
                foreach (var fb in Model.FBs)
                    _blocks.Children.Add(new FbPrimitive(fb));
                return;
            }
            if (e.OldItems != null)
                foreach (var p in _blocks.Children.OfType<FbPrimitive>().Where(p => e.OldItems.Contains(p.Fb)).ToList())
                {
                    if (_selected == p)
                        Select(null);
                    _blocks.Children.Remove(p);
                }
            if (e.NewItems != null)
                foreach (SchemeItemVM fb in e.NewItems)
                    _blocks.Children.Add(new FbPrimitive(fb));
        }

        private void LinesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _lines.Children.Clear();
                // ConnectionLines holds KeyValuePair<PointVM, LineVM> entries, and views are made
                // from the LineVM values.
                foreach (var line in Model.ConnectionLines.Values)
                    _lines.Children.Add(new ConnectionLine(line));
                return;
            }
            if (e.OldItems != null)
                foreach (KeyValuePair<PointVM, LineVM> pair in e.OldItems)
                    _lines.Children.Remove(pair.Value.Visual);
            if (e.NewItems != null)
                foreach (KeyValuePair<PointVM, LineVM> pair in e.NewItems)
                    _lines.Children.Add(new ConnectionLine(pair.Value));
        }

        /// <summary>
        /// Размер дисплея - по крайним ФБ, чтобы прокрутка доставала до всех
        /// </summary>
        private void FitSurface()
        {
            var blocks = _blocks.Children.OfType<FbPrimitive>().ToList();
            // DefaultIfEmpty makes Max return 0 when there are no blocks, giving a 200 by 200
            // surface. A block at X 300 with width 120 gives width 620.
            var width = blocks.Select(p => p.TopLeft.X + p.ActualWidth).DefaultIfEmpty().Max() + 200;
            var height = blocks.Select(p => p.TopLeft.Y + p.ActualHeight).DefaultIfEmpty().Max() + 200;
            // Only differing values are assigned. A new size triggers another layout pass, after
            // which this handler finds nothing to change.
            if (_surface.Width != width)
                _surface.Width = width;
            if (_surface.Height != height)
                _surface.Height = height;
        }

        private void Zoom(object sender, MouseWheelEventArgs e)
        {
            // Only the Ctrl modifier on its own zooms. Any other combination leaves the wheel to
            // scroll.
            if (Keyboard.Modifiers != ModifierKeys.Control)
                return;
            e.Handled = true;
            // Both positions are taken before scaling: the mouse in viewer coordinates and the
            // point in unscaled surface coordinates.
            var mouse = e.GetPosition(_scroll);
            var point = e.GetPosition(_surface);
            // Each notch multiplies the scale by 1.25 or by 0.8, and the two cancel: 1, then 1.25,
            // then back to 1. The code sets no lower or upper limit.
            _scale.ScaleX = _scale.ScaleY = _scale.ScaleX * (e.Delta > 0 ? 1.25 : 0.8);
            // Layout is updated so the scroll extent reflects the new scale before offsets are
            // set, because ScrollViewer clamps offsets to its current extent.
            _scroll.UpdateLayout();
            if (Settings.Default.ScaleAtMousePosition)
            {
                // Keeps the surface point under the cursor: with point X 400, new scale 1.25 and
                // mouse X 100, the offset is 400, and 400 × 1.25 − 400 = 100 is the cursor
                // position.
                _scroll.ScrollToHorizontalOffset(point.X * _scale.ScaleX - mouse.X);
                _scroll.ScrollToVerticalOffset(point.Y * _scale.ScaleY - mouse.Y);
            }
        }

        #endregion

        #region Мышь: выбор и перемещение ФБ, соединение ног

        private static T Find<T>(object source) where T : class
        {
            // Walks up the visual tree from the hit element. The loop ends at the root, or at once
            // for a non-Visual source such as a text Run, and then returns null.
            for (var d = source as DependencyObject; d is Visual; d = VisualTreeHelper.GetParent(d))
            {
                var fe = d as FrameworkElement;
                // The element itself is checked before its DataContext, and the lowest match wins,
                // so a leg row whose DataContext is the leg is found before the block that
                // contains it.
                if (d is T)
                    return (T)(object)d;
                if (fe != null && fe.DataContext is T)
                    return (T)fe.DataContext;
            }
            return null;
        }

        private void SurfaceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var leg = Find<ConnectionPointVM>(e.OriginalSource);
            var block = Find<FbPrimitive>(e.OriginalSource);
            // Selection runs on every press, so clicking empty space deselects.
            Select(block);
            if (Model.IsDebugging)
            {
                // While debugging, a press only selects, and a double-click on a leg writes a
                // value. No move or connection starts.
                if (leg != null && e.ClickCount == 2)
                    WriteValue(leg);
                return;
            }
            var position = e.GetPosition(_surface);
            // Legs with Direction None do not start a connection; the press falls through to
            // moving their block.
            if (leg != null && leg.Direction != Direction.None)
            {
                _connectFrom = leg;
                // The dashed line starts at the leg's scheme coordinates. IsHitTestVisible false
                // keeps it out of InputHitTest at release.
                _connectLine = new Line { X1 = leg.Coordinates.X, Y1 = leg.Coordinates.Y, X2 = position.X, Y2 = position.Y, Stroke = Brushes.Gray, StrokeDashArray = { 2, 2 }, IsHitTestVisible = false };
                _lines.Children.Add(_connectLine);
            }
            else if (block != null)
            {
                _moving = block;
                // The offset from TopLeft to the press point keeps the block from jumping: a press
                // at (150, 90) on a block at (100, 60) gives (50, 30).
                _movingOffset = position - block.Fb.TopLeft;
            }
            else
                return;
            // Capture keeps move and release events coming to the surface after the cursor leaves
            // it, so every drag ends in SurfaceMouseUp.
            _surface.CaptureMouse();
            e.Handled = true;
        }

        private void SurfaceMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(_surface);
            if (_connectLine != null)
            {
                _connectLine.X2 = position.X;
                _connectLine.Y2 = position.Y;
            }
            else if (_moving != null)
            {
                var topLeft = position - _movingOffset;
                // Clamped at 0, so blocks cannot be dragged to negative coordinates. Only the
                // model's TopLeft is written here.
                _moving.Fb.TopLeft = new Point(Math.Max(0, topLeft.X), Math.Max(0, topLeft.Y));
            }
        }

        private void SurfaceMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_connectLine != null)
            {
                _lines.Children.Remove(_connectLine);
                // The target leg is found by hit-testing the release point. Connect ignores a null
                // target, so releasing over empty space connects nothing.
                Connect(_connectFrom, Find<ConnectionPointVM>(_surface.InputHitTest(e.GetPosition(_surface))));
            }
            // The state is cleared and capture released on every release, including releases that
            // started no drag.
            _connectLine = null;
            _connectFrom = null;
            _moving = null;
            _surface.ReleaseMouseCapture();
        }

        /// <summary>
        /// Связь выхода со входом (вход берёт значение выхода); прежняя связь входа снимается
        /// </summary>
        private void Connect(ConnectionPointVM a, ConnectionPointVM b)
        {
            if (a == null || b == null)
                return;
            // If a is not an input, b is taken as the input, so either argument order works when
            // one leg is an input. SelectSource relies on this.
            var input = a.Direction == Direction.In ? a : b;
            var output = input == a ? b : a;
            // Both directions must accept, through PointVM.CanAttach and any overrides; the base
            // rule refuses a leg attaching to itself.
            if (!input.CanAttach(output) || !output.CanAttach(input))
                return;
            Model.RemoveConnectionLine(input);
            Model.AddConnectionLine(input, output, null);
        }

        private void Select(FbPrimitive block)
        {
            if (_selected != null)
                _selected.IsSelected = false;
            // The settings panel is rebuilt only when the selection changes, so reselecting the
            // same block keeps the panel in use.
            if (_selected != block)
                _settings.Child = block == null ? null : FbSettings(block.Fb);
            _selected = block;
            if (block == null)
                return;
            block.IsSelected = true;
            // History gets an entry only when the last one refers to a different FB, so clicking
            // the same block twice adds it once.
            if (Model.History.LastOrDefault()?.FB != block.Fb)
                Model.AddHistoryItem(block.Fb);
        }

        private void GoTo(SchemeItemVM fb)
        {
            // Nothing happens if the FB has no primitive, as with a null FB from DoLineMenuAction.
            var block = _blocks.Children.OfType<FbPrimitive>().FirstOrDefault(p => p.Fb == fb);
            if (block == null)
                return;
            Select(block);
            // BringIntoView makes the enclosing ScrollViewer scroll the block into view.
            block.BringIntoView();
        }

        private void GoToHistory()
        {
            var index = _history.SelectedIndex;
            // Setting SelectedIndex to -1 below re-enters this handler, and that second call stops
            // here.
            if (index < 0)
                return;
            // The FB is read before the selection is cleared, since SelectedItem becomes null
            // afterwards.
            var fb = ((HistoryItem)_history.SelectedItem).FB;
            _history.SelectedIndex = -1;
            // The history is cropped at the chosen index before navigating. Select in GoTo may
            // then add the FB again.
            Model.CropHistory(index);
            GoTo(fb);
        }

        #endregion

        #region Команды схемы

        private static Button ToolButton(string caption, Action action)
        {
            // The command's handler ignores its arguments and runs the action. The caption is both
            // the button text and the command name.
            return new Button { Content = caption, Margin = new Thickness(2, 0, 2, 0), Command = new EventedNamedUserCommand(caption, (s, p) => action()) };
        }

        private static MenuItem MenuCommand(string caption, Action action)
        {
            var command = new EventedNamedUserCommand(caption, (s, p) => action());
            return new MenuItem { Header = command.Caption, Command = command };
        }

        /// <summary>
        /// Runs the action on the selected block's FB; without a selection it does nothing.
        /// </summary>
        private void Selected(Action<SchemeItemVM> action)
        {
            if (_selected != null)
                action(_selected.Fb);
        }

        private void FillPalette()
        {
            var palette = new FBListVM();
            // Templates are listed in name order.
            foreach (var template in App.FbTemplates.OrderBy(t => t.Name))
                palette.Add(template);
            _palette.ItemsSource = palette;
        }

        /// <summary>
        /// Новый ФБ из выбранного шаблона - в видимом углу схемы
        /// </summary>
        private void AddFb()
        {
            var template = _palette.SelectedItem as FBTemplateVM;
            if (template == null)
                return;
            var fb = new SchemeItemVM(template, Model);
            // Scroll offsets are in scaled pixels, so they are divided by the scale: an offset of
            // 400 at scale 2 gives (400 + 20) / 2 = 210.
            fb.TopLeft = new Point((_scroll.HorizontalOffset + 20) / _scale.ScaleX, (_scroll.VerticalOffset + 20) / _scale.ScaleY);
            fb.Order = 0;
            // The cast after adding requires Model to be a Fb32SchemeVM; any other model type
            // throws there.
            Model.AddNewFB(fb);
            ((Fb32SchemeVM)Model).IsChanged = true;
            GoTo(fb);
        }

        private void RemoveFb(SchemeItemVM fb)
        {
            if (MessageBox.Show("Удалить ФБ '" + fb.Name + "' со схемы?", "Внимание!", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Removal passes the block's Visual, not the SchemeItemVM. FBsChanged removes the
                // primitive when the FBs collection reports the removal.
                Model.RemoveFb(fb.Visual);
                ((Fb32SchemeVM)Model).IsChanged = true;
            }
        }

        private void DuplicateFb(SchemeItemVM fb)
        {
            var copy = fb.Duplicate((Fb32SchemeVM)Model);
            // The copy is placed 20 units right of and below the source block.
            copy.TopLeft = fb.TopLeft + new Vector(20, 20);
            copy.Order = 0;
            Model.AddNewFB(copy);
            // The name is made unique only after the copy has been added to the model.
            copy.Name = copy.UniqueFbName(copy.Name);
            GoTo(copy);
        }

        private void ShowDescriptions(bool show)
        {
            // The saved setting is shared by all schemes, so every loaded scheme is refreshed, not
            // only this one.
            Settings.Default.ShowDescriptions = show;
            Settings.Default.Save();
            foreach (var scheme in App.Schemes.Where(s => s.IsLoaded))
                scheme.UpdateDescriptionsVisibility();
        }

        private void ToggleAddresses()
        {
            // The table is built once, from the model at first use. Later toggles only show or
            // hide it.
            if (_addresses.Children.Count == 0)
                FillAddresses();
            _addresses.Visibility = _addresses.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void FillAddresses()
        {
            var vm = new AdressAssignedVM(Model);
            var grid = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, ItemsSource = vm.AssignedOut };
            // Each entry is "binding path:header", split at the colon.
            foreach (var column in new[] { "FBName:ФБ", "Name:Нога", "DataTypeString:Тип", "PreferredAddress:Адрес", "DataSize:Размер", "HumanName:Сетевое имя", "FreeAdress:Свободно" })
            {
                var parts = column.Split(':');
                grid.Columns.Add(new DataGridTextColumn { Header = parts[1], Binding = new Binding(parts[0]) });
            }
            var total = new TextBlock { Margin = new Thickness(4) };
            total.SetBinding(TextBlock.TextProperty, new MultiBinding { StringFormat = "Занято {0} байт из {1}", Bindings = { new Binding("OccupiedMemory") { Source = vm }, new Binding("TotalMemory") { Source = vm } } });
            // The total is docked before the grid is added, so the grid, as the last child, fills
            // the remaining height.
            SetDock(total, Dock.Bottom);
            _addresses.Children.Add(total);
            _addresses.Children.Add(grid);
        }

        /// <summary>
        /// Настройки выбранного ФБ: имя, примечание, число видимых входов и выходов; ноги - константа, тип данных (из допустимых),
        /// адреса, сетевое имя и порядок, хранение, флаги. Правки идут через свойства ФБ и ног (ValuableDataChanged - схема изменена)
        /// </summary>
        private static FrameworkElement FbSettings(SchemeItemVM fb)
        {
            var fields = new WrapPanel { Margin = new Thickness(2) };
            // Each entry is "path:caption:width", and the width text is parsed as the TextBox
            // width.
            foreach (var field in new[] { "Name:Имя:150", "UserNote:Примечание:250", "InputsCount:Входов:40", "OutputsCount:Выходов:40" })
            {
                var parts = field.Split(':');
                fields.Children.Add(new TextBlock { Text = parts[1], VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 2, 0) });
                var box = new TextBox { Width = double.Parse(parts[2]) };
                // These bindings have no Source. They resolve against the panel's DataContext, the
                // FB, which is set below.
                box.SetBinding(TextBox.TextProperty, parts[0]);
                fields.Children.Add(box);
            }

            var legs = new DataGrid { AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false };
            // Rows are the FB's AllLegs, and each row's cells bind to leg properties.
            legs.SetBinding(ItemsControl.ItemsSourceProperty, "AllLegs");
            legs.Columns.Add(new DataGridTextColumn { Header = "Нога", Binding = new Binding("Name"), IsReadOnly = true });
            legs.Columns.Add(new DataGridTextColumn { Header = "Константа", Binding = new Binding("DefaultValue2Str") });
            legs.Columns.Add(new DataGridTemplateColumn { Header = "Тип данных", CellTemplate = new DataTemplate { VisualTree = DataTypeCell() } });
            foreach (var column in new[] { "PreferredAddress:Адрес", "PreferredAddressModbus:Адрес Modbus", "HumanName:Сетевое имя", "NetVarOrder:Порядок сетевой" })
            {
                var parts = column.Split(':');
                legs.Columns.Add(new DataGridTextColumn { Header = parts[1], Binding = new Binding(parts[0]) });
            }
            legs.Columns.Add(new DataGridCheckBoxColumn { Header = "Хранить", Binding = new Binding("IsStored") });
            legs.Columns.Add(new DataGridTemplateColumn { Header = "Флаги", CellTemplate = new DataTemplate { VisualTree = FlagsCell() } });

            // DataContext is set on the container, so every field and the leg grid inherit the FB.
            var panel = new DockPanel { DataContext = fb };
            SetDock(fields, Dock.Top);
            panel.Children.Add(fields);
            panel.Children.Add(legs);
            return panel;
        }

        /// <summary>
        /// Тип данных ноги: выбор из допустимых (как на вкладке шаблонов), если их больше одного, иначе - только показ
        /// </summary>
        private static FrameworkElementFactory DataTypeCell()
        {
            var allowed = new Style(typeof(ComboBoxItem));
            // Each item is a tuple whose Item1 enables or disables its entry in the drop-down.
            allowed.Setters.Add(new Setter(IsEnabledProperty, new Binding("Item1")));
            var choice = new FrameworkElementFactory(typeof(ComboBox));
            // A binding without a path passes the whole leg to the converter, which produces the
            // list.
            choice.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Converter = new AvaliableArgumentTypes() });
            choice.SetValue(ItemsControl.DisplayMemberPathProperty, "Item2");
            choice.SetValue(ItemsControl.ItemContainerStyleProperty, allowed);
            // Item2 is both the shown text and the selected value, matched against DataTypeString.
            // The PropertyChanged trigger writes a choice as soon as it changes.
            choice.SetValue(Selector.SelectedValuePathProperty, "Item2");
            choice.SetBinding(Selector.SelectedValueProperty, new Binding("DataTypeString") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // The ComboBox and TextBlock share one Grid cell. Their visibilities come from a
            // property and its inverted counterpart.
            choice.SetBinding(VisibilityProperty, new Binding("CanChooseDataType2Visibility"));
            var fixedType = new FrameworkElementFactory(typeof(TextBlock));
            fixedType.SetBinding(TextBlock.TextProperty, new Binding("DataTypeString"));
            fixedType.SetBinding(VisibilityProperty, new Binding("CanChooseDataType2VisibilityInverted"));
            var cell = new FrameworkElementFactory(typeof(Grid));
            cell.SetBinding(ToolTipProperty, new Binding { Converter = new AvaliableArgumentTypeConvertor() });
            cell.AppendChild(choice);
            cell.AppendChild(fixedType);
            return cell;
        }

        /// <summary>
        /// Флаги выхода - флажками (FlagName, IsSet)
        /// </summary>
        private static FrameworkElementFactory FlagsCell()
        {
            var flag = new FrameworkElementFactory(typeof(CheckBox));
            flag.SetBinding(ContentControl.ContentProperty, new Binding("FlagName"));
            // IsChecked binds two-way by default, so ticking a box sets FlagItemVM.IsSet.
            flag.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSet"));
            flag.SetValue(MarginProperty, new Thickness(0, 0, 6, 0));
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var flags = new FrameworkElementFactory(typeof(ItemsControl));
            flags.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("FlagsModel"));
            // A horizontal StackPanel template lays a leg's flags side by side.
            flags.SetValue(ItemsControl.ItemsPanelProperty, new ItemsPanelTemplate(row));
            flags.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = flag });
            return flags;
        }

        /// <summary>
        /// Контекстное меню ФБ и его ног
        /// </summary>
        private void SurfaceMenu(object sender, MouseButtonEventArgs e)
        {
            var leg = Find<ConnectionPointVM>(e.OriginalSource);
            var block = Find<FbPrimitive>(e.OriginalSource);
            // Clicks outside a block show no menu and leave the event unhandled.
            if (block == null)
                return;
            Select(block);
            var menu = new ContextMenu();
            // Writing a value is offered only while debugging, and only for a leg with an address.
            if (leg != null && Model.IsDebugging && leg.Adress.HasValue)
                menu.Items.Add(MenuCommand("Записать значение...", () => WriteValue(leg)));
            if (leg != null && leg.Direction == Direction.In && !Model.IsDebugging)
                menu.Items.Add(MenuCommand("Подключить к выходу...", () => SelectSource(leg)));
            if (leg != null && leg.Direction == Direction.Out && !Model.IsDebugging)
                menu.Items.Add(MenuCommand("Сетевая переменная контроллера...", () => SelectNetVar(leg)));
            if (!Model.IsDebugging)
            {
                menu.Items.Add(MenuCommand("Удалить ФБ", () => RemoveFb(block.Fb)));
                menu.Items.Add(MenuCommand("Дублировать ФБ", () => DuplicateFb(block.Fb)));
                menu.Items.Add(MenuCommand("Выше по порядку", () => Model.MoveFbOrderUp(block.Fb)));
                menu.Items.Add(MenuCommand("Ниже по порядку", () => Model.MoveFbOrderDown(block.Fb)));
            }
            // The menu opens only when it has items; while debugging, a click on a block away from
            // a writable leg opens nothing.
            menu.IsOpen = menu.Items.Count > 0;
            e.Handled = true;
        }

        private void SelectSource(ConnectionPointVM input)
        {
            var dlg = new SelectLegDialog { Owner = Window.GetWindow(this), Title = "Выход для " + input.SelfNameString, Schema = Model };
            // The dialog restricts the choice to outputs, and Connect works out which side is the
            // input.
            dlg.DesiredLegType = Direction.Out;
            if (dlg.ShowDialog() == true)
                Connect(dlg.SelectedLeg, input);
        }

        private void SelectNetVar(ConnectionPointVM output)
        {
            var dlg = new SelectFromDictionaryDialog { Owner = Window.GetWindow(this), Items = App.Controllers };
            if (dlg.ShowDialog() != true)
                return;
            var netVar = dlg.SelectedChild as NetvarDescription;
            // A selection other than a NetvarDescription changes nothing.
            if (netVar == null)
                return;
            output.HumanName = netVar.Name;
            // The network variable's address is stored in its string form.
            output.PreferredAddress = netVar.Address.ToString();
        }

        /// <summary>
        /// Меню линии связи: переход к ФБ источника или приёмника, удаление связи
        /// </summary>
        private void LineMenu(object sender, MouseButtonEventArgs e)
        {
            // The model raises LineMouseRightButtonUp with the LineVM as sender; any other sender
            // makes this cast throw.
            var line = (LineVM)sender;
            e.Handled = true;
            var menu = new ContextMenu();
            menu.Items.Add(MenuCommand("Перейти к источнику", () => DoLineMenuAction(line, new LineMenuActionEventArgs { Action = LineMenuAction.GoToSource })));
            menu.Items.Add(MenuCommand("Перейти к приёмнику", () => DoLineMenuAction(line, new LineMenuActionEventArgs { Action = LineMenuAction.GoToDestination })));
            // Deletion is not offered while debugging, but navigation is.
            if (!Model.IsDebugging)
                menu.Items.Add(MenuCommand("Удалить связь", () => Model.RemoveConnectionLine(line)));
            menu.IsOpen = true;
        }

        private void DoLineMenuAction(LineVM line, LineMenuActionEventArgs e)
        {
            // Line ends that are not ConnectionPointVM give no navigation.
            var point = (e.Action == LineMenuAction.GoToSource ? line.SourcePoint : line.DestinationPoint) as ConnectionPointVM;
            if (point != null)
                GoTo(point.FB as SchemeItemVM);
        }

        #endregion

        #region Компиляция и отладка

        private IFBCompiler Compiler()
        {
            var vm = (Fb32SchemeVM)Model;
            // Mega12 controllers get M12Compiler, and every other controller type gets
            // FB32Compiler. The model must be a Fb32SchemeVM.
            return vm.ControllerType == EControllerType.Mega12 ? (IFBCompiler)new M12Compiler(vm) : new FB32Compiler(vm);
        }

        /// <summary>
        /// Компиляция; при ошибках - их список, иначе null
        /// </summary>
        private byte[] Compile(IFBCompiler compiler, out IEnumerable<LegMapRecord> memoryMap)
        {
            string log, errors, check;
            try
            {
                var bytes = compiler.CompileScheme(out log, out errors, out memoryMap);
                // Any non-empty error text stops here with null. memoryMap still holds what the
                // compiler returned.
                if (!string.IsNullOrEmpty(errors))
                {
                    MessageWindow.Show(errors, "Ошибки компиляции схемы " + Model.Name);
                    return null;
                }
                // A failed check only shows its report; the bytes are still returned.
                if (!compiler.CheckCompiled(bytes, out check))
                    MessageWindow.Show(check, "Проверка скомпилированной схемы " + Model.Name);
                return bytes;
            }
            catch (Exception e)
            {
                // memoryMap is assigned here because an out parameter must be set on every return
                // path.
                memoryMap = null;
                MessageWindow.Show(e.Message, "Ошибки компиляции схемы " + Model.Name);
                return null;
            }
        }

        private void Compile()
        {
            IEnumerable<LegMapRecord> memoryMap;
            var bytes = Compile(Compiler(), out memoryMap);
            // The window gets the bytes and a tab-separated address table built from memoryMap,
            // and is shown without blocking.
            if (bytes != null)
                new CompileResultWindow(bytes, AddressSpace(memoryMap)) { Owner = Window.GetWindow(this) }.Show();
        }

        /// <summary>
        /// Адресное пространство: строки - по переводу строки, ячейки - по табуляции
        /// </summary>
        private static string AddressSpace(IEnumerable<LegMapRecord> memoryMap)
        {
            var sb = new StringBuilder("ФБ\tНога\tТип\tСтраница\tАдрес\tРазмер\tСетевое имя");
            foreach (var record in memoryMap)
            {
                // Records whose Leg is not a (SchemeItemVM, ConnectionPointVM) tuple get empty
                // block, leg, type and name cells but keep page, start and size.
                var leg = record.Leg as Tuple<SchemeItemVM, ConnectionPointVM>;
                // One row per record: for leg Out of block Sum1 at start 10 with size 2, the cells
                // are Sum1, Out, its type, the page caption, 10, 2 and the network name, joined by
                // tabs.
                sb.Append(Environment.NewLine).Append(string.Join("\t", leg == null ? string.Empty : leg.Item1.Name, leg == null ? string.Empty : leg.Item2.Name,
                    leg == null ? string.Empty : leg.Item2.DataTypeString, record.Page.Caption, record.Start, record.Size, leg == null ? string.Empty : leg.Item2.HumanName));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Отладка (FB32): компиляция, адреса ног по бинарнику, окно записи/запуска; затем значения ног и команды контроллеру
        /// </summary>
        private void StartDebugging()
        {
            IEnumerable<LegMapRecord> memoryMap;
            // Always compiles with FB32Compiler, whatever the ControllerType, unlike Compile.
            var bytes = Compile(new FB32Compiler((Fb32SchemeVM)Model), out memoryMap);
            if (bytes == null)
                return;
            Fb32Decompiler.Decompile(bytes, Model);
            // Debugging starts only when the dialog returns true. Cancelling leaves _debug and
            // IsDebugging unchanged.
            if (new Debugging(Model, bytes) { Owner = Window.GetWindow(this) }.ShowDialog() != true)
                return;
            _debug = new DebuggingVM(bytes, Model);
            Model.IsDebugging = true;
        }

        private void WriteValue(ConnectionPointVM leg)
        {
            // Nothing is written without a debug session, a leg address and a current value.
            if (_debug == null || !leg.Adress.HasValue || leg.CurrentValue == null)
                return;
            var dlg = new InputValueWindow(leg) { Owner = Window.GetWindow(this) };
            // The register number is the leg address plus 1024. At most 4 bytes of the
            // BitConverter output are sent, fewer for smaller legs: DataSize 2 sends the first two
            // bytes.
            if (dlg.ShowDialog() == true)
                _debug.WriteRegisterValue((ushort)(leg.Adress.Value + 1024), BitConverter.GetBytes(dlg.NewValue).Take(Math.Min(4, (int)leg.DataSize)).ToArray());
        }

        #endregion
    }

    /// <summary>
    /// Примитив дисплея с видом ФБ: стоит на слое в координатах TopLeft ФБ
    /// </summary>
    internal class FbPrimitive : Decorator, IPrimitive
    {
        private bool _isSelected;

        public FbPrimitive(SchemeItemVM fb)
        {
            Fb = fb;
            Child = new FBTemplateView(fb);
            // The initial canvas position comes from the FB's TopLeft; the explicit extPoint cast
            // copies X and Y.
            TopLeft = (extPoint)fb.TopLeft;
        }

        public SchemeItemVM Fb { get; private set; }

        public event EventHandler<RectChangedEventArgs> RectChanged;

        public extPoint TopLeft
        {
            get { return new extPoint(Canvas.GetLeft(this), Canvas.GetTop(this)); }
            set
            {
                // The old rect is captured before moving, so RectChanged carries both the old and
                // the new position.
                var old = Rect;
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
                var handler = RectChanged;
                if (handler != null)
                    handler(this, new RectChangedEventArgs(old, Rect));
            }
        }

        public extRect Rect
        {
            // The size comes from ActualWidth and ActualHeight, which are 0 before the first
            // layout.
            get { return new extRect(TopLeft, new extPoint(TopLeft.X + ActualWidth, TopLeft.Y + ActualHeight)); }
            set
            {
                TopLeft = value.TopLeft;
                // The Size setter fixes Width and Height, which replaces the size the content
                // would produce.
                Size = value.Size;
            }
        }

        public Size Size
        {
            // The getter returns the rendered size, not the Width and Height set below.
            get { return RenderSize; }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // A new blue glow effect is created on each selection, and deselection removes it.
                Effect = value ? new DropShadowEffect { Color = Colors.Blue, ShadowDepth = 0, BlurRadius = 12 } : null;
            }
        }

        public bool IsFullscreen { get; set; }

        public FrameworkElement Element { get { return this; } }

        public IEnumerable<IPublishedProperty> PublishedProperties { get { return Enumerable.Empty<IPublishedProperty>(); } }

        public bool CanMove { get { return true; } }

        public bool CanResize { get { return false; } }

        public bool CanSelect { get { return true; } }

        public bool HitTestRect(extRect selectionRectangle, Renlenor.Arm.Display.SelectionMode mode)
        {
            var r = Rect;
            var s = selectionRectangle;
            // Full mode requires the block rect to lie wholly inside the selection; a block
            // spanning 10 to 50 inside a selection from 0 to 100 passes.
            if (mode == Renlenor.Arm.Display.SelectionMode.Full)
                return r.Left >= s.Left && r.Top >= s.Top && r.Left + r.Width <= s.Left + s.Width && r.Top + r.Height <= s.Top + s.Height;
            // Otherwise any overlap counts, touching edges included: a block with Left 100 meets a
            // selection whose right edge is 100.
            return r.Left <= s.Left + s.Width && s.Left <= r.Left + r.Width && r.Top <= s.Top + s.Height && s.Top <= r.Top + r.Height;
        }

        public Geometry DisplayGeometry(FrameworkElement relativeTo)
        {
            // The rectangle starts at the block's origin translated into relativeTo coordinates,
            // with the untransformed RenderSize.
            return new RectangleGeometry(new System.Windows.Rect(TranslatePoint(new Point(), relativeTo), RenderSize));
        }

        public extRect DisplayBoundingRect()
        {
            return Rect;
        }

        public void DisplayBoundingPoints(FrameworkElement relativeTo, out extPoint TL, out extPoint TR, out extPoint BR, out extPoint BL)
        {
            // Each corner is translated separately, so any transform between this element and
            // relativeTo applies to every corner.
            TL = (extPoint)TranslatePoint(new Point(0, 0), relativeTo);
            TR = (extPoint)TranslatePoint(new Point(ActualWidth, 0), relativeTo);
            BR = (extPoint)TranslatePoint(new Point(ActualWidth, ActualHeight), relativeTo);
            BL = (extPoint)TranslatePoint(new Point(0, ActualHeight), relativeTo);
        }

        public void ParentMoved(IPrimitive parent)
        {
        }

        public void Invalidate()
        {
            InvalidateVisual();
        }
    }
}
