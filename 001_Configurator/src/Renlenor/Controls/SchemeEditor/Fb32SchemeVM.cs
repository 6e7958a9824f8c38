/*
 * Presents one function-block scheme for editing by wrapping a NewSchemeModel and mirroring its
 * connection settings into change-notifying properties. The constructor only copies header data.
 * Load turns each model FB into a SchemeItemVM, resolves input links into LineVM lines keyed by
 * destination point, and renumbers the blocks. Unload and RemoveFb tear that graph down, and
 * GetDTO reads it back into a fresh model. The FB collection, the line dictionary and the link
 * counters are shared by these methods, so Load must run before anything that walks the graph.
 * Changes to blocks and lines raise IsChanged, which drives the Title star and the bold font
 * weight.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Configurator.Model.DataStorage;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Renlenor.Interfaces.Silverlight.Tools;
using System.Windows.Controls;
using Configurator.HardWorks;
using Configurator.NewModel;
using Configurator.Enums;
using LineVM = Renlenor.Controls.SchemeEditor.LineVM;


namespace Renlenor.Controls.SchemeEditor
{
    public class Fb32SchemeVM : PropertyChangedEventFirer, ISchemeVM
    {
        /// <summary>
        /// Built in Load from the injected templates plus any templates carried inside the scheme,
        /// keyed by template Id with the first occurrence winning. It stays null until the first
        /// Load, which is why Duplicate falls back to _tmplts.
        /// </summary>
        private Dictionary<System.Guid, FBTemplateVM> _templatesDict;
        private IEnumerable<FBTemplateVM> _tmplts;

        #region Constructors and destructor

        /// <summary>
        /// Schema is assigned before the property setters run, because ControllerType and Address
        /// write their value back into Schema. ComName, BaudRate and Timeout are copied only later,
        /// by Load.
        /// </summary>
        public Fb32SchemeVM(NewSchemeModel schema, IEnumerable<FBTemplateVM> templates)
        {
            InstancesCr++;
            Schema = schema;
            _tmplts = templates;
            this.ControllerType = schema.ControllerType;
            this.Address = Schema.Address;
            this.LastWriteTime = schema.LastWriteTime;
            this.LastWriteUser = schema.LastWriteUser;
            // _name is still null at this point, so the name comes from the model whenever the
            // model has a non-empty one.
            if (String.IsNullOrEmpty(this.Name) && !String.IsNullOrEmpty(schema.Name)) this.Name = schema.Name;
            this.Title = this.Name;
            SizeMemory = schema.SizeMemory;
        }

        /// <summary>
        /// Counts live instances as created minus finalized. An unreachable object still counts
        /// until the garbage collector runs its finalizer.
        /// </summary>
        public static int Instances { get { return InstancesCr - InstancesDe; } }
        public static int InstancesCr = 0;
        public static int InstancesDe = 0;

        ~Fb32SchemeVM()
        {
            InstancesDe++;
        }

        #endregion

        #region History item presentation

        private string _name;

        /// <summary>
        /// AddHistoryItem appends at the end, and CropHistory also trims from the end.
        /// </summary>
        public ObservableCollection<HistoryItem> _selectionHistory = new ObservableCollection<HistoryItem>();

        public IReadOnlyCollection<HistoryItem> History { get { return _selectionHistory; } }

        /// <summary>
        /// A null block is ignored, so only real selections enter the history.
        /// </summary>
        public void AddHistoryItem(SchemeItemVM fb)
        {
            if (fb != null)
            {
                _selectionHistory.Add(new HistoryItem(fb));
            }
        }


        /// <summary>
        /// Keeps the first length entries. With five items and length 3, the items at indexes 4 and
        /// 3 are removed. A length of zero or less empties the list.
        /// </summary>
        public void CropHistory(int length)
        {
            while (_selectionHistory.Count > length)
            {
                _selectionHistory.RemoveAt(_selectionHistory.Count - 1);
            }
        }

        #endregion

        #region Data properties

        public NewSchemeModel Schema { get; private set; }

        /// <summary>
        /// Reads the nullable model value with .Value, so the model must already hold a frequency.
        /// </summary>
        public byte ExecuteFrequency { get => Schema.ExecuteFrequency.Value;
            set { Schema.ExecuteFrequency = value; Fire(nameof(ExecuteFrequency)); }
        }

        /// <summary>
        /// Raises Title as well, but only stores the name locally; the model is not updated and
        /// Title itself is recomputed in DoOnSetIsChanged.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                Fire(nameof(Name));
                Fire(nameof(Title));
            }
        }

        /// <summary>
        /// Writes straight through to the model, so GetDTO and an unloaded scheme see the same
        /// value.
        /// </summary>
        public uint? SizeMemory { get => Schema.SizeMemory;
            set { Schema.SizeMemory = value; Fire(nameof(SizeMemory)); }
        }

        public string Description
        {
            get { return Schema.Description; }
            set { Schema.Description = value; Fire(nameof(Description)); }
        }

        #endregion

        #region Display (graphics) properties

        public FrameworkElement SchemeEditorControl { get; set; }

        public bool IsLoaded { get { return SchemeEditorControl != null; } }

        /// <summary>
        /// Starts true, so a newly created or duplicated scheme reports that it still has to be
        /// loaded.
        /// </summary>
        private bool _needReload = true;

        public bool NeedReload
        {
            get { return _needReload; }
            set { if (_needReload != value) { _needReload = value; Fire(nameof(NeedReload)); } }
        }

        #endregion

        public Configurator.HardWorks.MIVOTOR SelectedProtocol { get; set; }
        public IConnection SelectedChannel { get; set; }
        private string _comName;
        /// <summary>
        /// Like BaudRate, Address and Timeout, the value is kept in a field and pushed into Schema,
        /// and notification fires only on a real change.
        /// </summary>
        public string ComName
        {
            get { return _comName; }
            set
            {
                if (_comName != value)
                {
                    _comName = value;
                    Schema.ComName = value;
                    Fire(nameof(ComName));
                }
            }
        }

        private uint _baudRate;
        public uint BaudRate
        {
            get { return _baudRate; }
            set
            {
                if (_baudRate != value)
                {
                    _baudRate = value;
                    Schema.BaudRate = value;
                    Fire(nameof(BaudRate));
                }
            }
        }

        private uint _address;
        public uint Address
        {
            get { return _address; }
            set
            {
                if (_address != value)
                {
                    _address = value;
                    Schema.Address = value;
                    Fire(nameof(Address));
                }
            }
        }

        private uint _timeout;
        public uint Timeout
        {
            get { return _timeout; }
            set
            {
                if (_timeout != value)
                {
                    _timeout = value;
                    Schema.Timeout = value;
                    Fire(nameof(Timeout));
                }
            }
        }



        #region Functional stuff (work area, loading, connections etc.)

        /// <summary>
        /// Rebuilds the whole editable graph from Schema, reporting problems in message boxes
        /// rather than throwing, except while remapping template legs.
        /// </summary>
        public void Load()
        {
            // Captured first because Unload and the setters below can alter IsChanged; the value
            // is restored at the end.
            var changed = IsChanged == true; // изменённая до (пере)загрузки схема остаётся изменённой
            // When already open, the model is replaced by a snapshot of the current blocks and
            // lines, so unsaved edits survive a reload.
            if (IsLoaded) Schema = GetDTO(); // перезагрузка открытой схемы - из её текущего состояния
            this.Unload();
            if (Schema == null) return;
            var err = string.Empty;
            // Duplicate Ids among the injected templates are skipped, so the first template with a
            // given Id is the one used.
            this._templatesDict = new Dictionary<Guid, FBTemplateVM>();
            foreach (var fb32Template in _tmplts)
            {
                if (!_templatesDict.ContainsKey(fb32Template.Id)) _templatesDict.Add(fb32Template.Id, fb32Template);
            }

            if (!string.IsNullOrWhiteSpace(err))
            {
                MessageBox.Show(err, "Выявлены конфликты справочника шаблонов" + Environment.NewLine + err);
            }

            //Шаблоны ФБ, которые имеются в схеме, загружаем в локальный и общий справочник
            foreach (var template in Schema.Templates)
            {
                // A template embedded in the scheme but unknown here is registered both locally
                // and in the application-wide template list.
                if (!this._templatesDict.ContainsKey(template.Id))
                {
                    var t = template;

                    // The indexer assignment yields the new template view model, which is then
                    // added to the global collection.
                    Configurator.App.FbTemplates.Add(_templatesDict[t.Id] = new FBTemplateVM(t));
                    
                    // Every FB of this template gets its template, input, output and variable ids
                    // reset to those of t. Legs are matched by Id or by name.
                    foreach (var fb in Schema.Fbs)
                    {
                        if (fb.TemplateId == template.Id)
                        {
                            fb.TemplateId = t.Id;
                            foreach (var leg in fb.Inputs)
                            {
                                leg.TemplateId = t.Id;
                                // Single throws if no template input matches or if several do.
                                // This loop sits outside any try block, so that exception leaves
                                // Load.
                                int inp = t.Inputs.IndexOf(t.Inputs.Single(i => i.Id == leg.TemplateInputId || i.Name == leg.Name));
                                leg.TemplateInputId = t.Inputs.ElementAt(inp).Id;
                            }

                            foreach (var leg in fb.Outputs)
                            {
                                leg.TemplateId = t.Id;
                                int outp = t.Outputs.IndexOf(t.Outputs.Single(i => i.Id == leg.TemplateOutputId || i.Name == leg.Name));
                                leg.TemplateOutputId = t.Outputs.ElementAt(outp).Id;
                            }

                            foreach (var variable in fb.Variables)
                            {
                                variable.TemplateId = t.Id;
                                int var = t.Variables.IndexOf(t.Variables.Single(i => i.Id == variable.TemplateVariableId));
                                if (var == -1) throw new InvalidOperationException("Ошибка загрузки ФБ. Не сопоставлены одна или несколько переменных.");
                                variable.TemplateVariableId = t.Variables.ElementAt(var).Id;
                            }
                        }
                    }
                }
            }

            // linkList maps each destination input point to the Link it should receive from a
            // source output.
            var fbs = Schema.Fbs;
            var linkList = new Dictionary<ConnectionPointVM, Link>();
            var errConnections = string.Empty;
            try
            {
                SchemeItemVM currentFb;
                // Each FB has its own try block, so a failing block is reported in errConnections
                // and the rest still load.
                foreach (var fb in fbs) {
                    try
                    {
                        this.loadedFbCount++;
                        // A block whose TemplateId is missing from _templatesDict throws here and
                        // is reported by the inner catch.
                        currentFb = new SchemeItemVM(fb, _templatesDict[fb.TemplateId], this);
                        AddNewFB(currentFb);
                        // Inputs that hold only link text get a Link parsed from it, but only when
                        // the text splits into exactly two parts on the separator.
                        foreach (var input in fb.Inputs.Where(y => !string.IsNullOrEmpty(y.Output) && y.LinkOutput == null))
                        {
                            // 'FB32_USO,1' - '¦'   //Fb32_USO.1-FB32_USO.1_Количество_параметров_для_ручной_модификации¦16
                            if (input.Output.Split('¦').Length == 2) input.LinkOutput = new Link(input.Output);

                        }
                        
                        foreach (var input in fb.Inputs.Where(y => y.LinkOutput != null))
                        {
                            // Pairs a model input with the view-model input at the same position,
                            // so the third model input is linked through the third input point.
                            var inputConPoints = currentFb.Inputs.SingleOrDefault(y => currentFb.Inputs.IndexOf(y) == fb.Inputs.IndexOf(input));
                            if (inputConPoints != null)
                                linkList.Add(inputConPoints, input.LinkOutput);
                            else
                                errConnections += $"Ошибка загрузки связи от '{input.LinkOutput.SourceFbName}.{input.LinkOutput.SourceLegName}' к '{fb.Name}.{input.Name}': не найден вход." + Environment.NewLine;
                        }


                    }
                    catch (Exception e)
                    {
                        errConnections += $"Ошибка загрузки ФБ '{fb.Name}'" + Environment.NewLine;
                    }
                }
            }
            catch (Exception e)
            {

            }

            // Reset here because LoadLinks and AddConnectionLine increment these counters.
            _connectedLinkCount = 0;
            failedLinkCount = 0;
            loadedLinkCount = 0;
            try
            {
                // LoadLinks finds source blocks through _fbs, so every block must be added before
                // this call.
                LoadLinks(AllConnectionPoints, linkList);
            }
            catch(Exception e)
            {
                MessageBox.Show($"Ошибка при загрузке связей ФБ: {e.Message}");
            }

            // Example: three links resolved out of five attempted gives two failures out of five.
            if (failedLinkCount > 0)
            {
                MessageBox.Show($"Ошибок загрузки: {failedLinkCount} из {loadedLinkCount}");
            }

            ReorderFBs();

            // The handler is copied to a local first, so it cannot become null between the check
            // and the call.
            var loadComplete = LoadComplete;
            if (loadComplete != null)
            {
                // The block count passed is that of the model, including blocks whose loading
                // failed.
                loadComplete(this, new LoadCompletedEventArgs(fbs.Count(), loadedLinkCount, failedLinkCount));
            }

            // Load-time edits such as auto-naming and renumbering are cleared from each block, so
            // only later edits mark it changed.
            foreach (var item in _fbs)
            {
                item.IsChanged = false;
                item.ValuableDataChanged += items_ValuableDataChanged;
            }

            // Re-applies the connection settings from the model, which may have been replaced by
            // the snapshot taken above.
            this.ComName = Schema.ComName;
            this.BaudRate = Schema.BaudRate;
            this.Timeout = Schema.Timeout;
            this.Address = Schema.Address;
            this.IsChanged = changed;

            // Each repeated name is reported once. Names A, B, A, A give the list [A].
            var names = this._fbs.Select(v => v.Name).ToList();
            var repeatFb = new List<string>();
            foreach (var s in names)
            {
                if (names.Count(name => name == s) >= 2 && !repeatFb.Contains(s)) { repeatFb.Add(s); }
            }

            if (repeatFb.Count()>0)
            {
                MessageBox.Show("Список ФБ которые повторяются: \n\n" + string.Join(Environment.NewLine, repeatFb), "Повтор ФБ");
            }

            if (!string.IsNullOrEmpty(errConnections)) { MessageBox.Show(errConnections, "Ошибки загрузки ФБ на схеме"); }
        }

        /// <summary>
        /// loadedLinkCount counts attempted links, failedLinkCount counts those that could not be
        /// resolved, and _connectedLinkCount tracks the lines currently registered.
        /// </summary>
        private int loadedLinkCount;
        private int _connectedLinkCount;
        private int failedLinkCount;
        private int loadedFbCount;

        /// <summary>
        /// Lines are keyed by destination point, so an input holds at most one line. The counter
        /// drops only when a line was actually found.
        /// </summary>
        public void RemoveConnectionLine(PointVM input)
        {
            LineVM line;
            if (_connectionLines.TryGetValue(input, out line))
            {
                _connectionLines.Remove(input);
                _connectedLinkCount--;
                if (line != null)
                {
                    line.LineChanged -= LineChanged;
                    line.LineMouseRightButtonUp -= this.OnLineMouseRightButtonUp;
                    // The visual is deselected and its handlers unhooked before Detach, so a
                    // removed line no longer marks the scheme changed or forwards clicks.
                    line.Visual.IsSelected = false;
                    line.Detach();
                }
            }
        }

        public void RemoveConnectionLine(LineVM line)
        {
            RemoveConnectionLine(line.DestinationPoint);
        }

        /// <summary>
        /// Throws ArgumentException when either endpoint is null; LoadLinks counts that as a failed
        /// link.
        /// </summary>
        public void AddConnectionLine(LineVM line)
        {
            if (line.SourcePoint == null || line.DestinationPoint == null) throw new ArgumentException("some point in line is null");

            _connectionLines.Add(line.DestinationPoint, line);
            line.LineChanged += LineChanged;
            line.LineMouseRightButtonUp += this.OnLineMouseRightButtonUp;
            _connectedLinkCount++;
        }

        public event EventHandler<MouseButtonEventArgs> LineMouseRightButtonUp;

        /// <summary>
        /// Right-clicks on any registered line reach subscribers of LineMouseRightButtonUp, with
        /// the sender and arguments passed unchanged.
        /// </summary>
        private void OnLineMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var onLineMouseRightButtonUp = this.LineMouseRightButtonUp;
            if (onLineMouseRightButtonUp != null)
            {
                onLineMouseRightButtonUp(sender, e);
            }
        }

        /// <summary>
        /// Parameters come destination first, but LineVM receives the source first.
        /// </summary>
        public void AddConnectionLine(ConnectionPointVM dest, ConnectionPointVM src, Point[] pathPoints)
        {
            AddConnectionLine(new LineVM(src, dest, true, pathPoints));
        }

        /// <summary>
        /// Keyed by destination input point, matching RemoveConnectionLine(PointVM).
        /// </summary>
        private ObservableDictionary<PointVM, LineVM> _connectionLines = new ObservableDictionary<PointVM, LineVM>();
        public IReadonlyDictionary<PointVM, LineVM> ConnectionLines { get { return _connectionLines; } }

        /// <summary>
        /// A lazy query over AllInputs and AllOutputs that is re-evaluated on every enumeration.
        /// Load passes it to LoadLinks.
        /// </summary>
        public IEnumerable<ConnectionPointVM> AllConnectionPoints
        {
            get
            {
                return _fbs.SelectMany(f => f.AllInputs.Concat(f.AllOutputs));
            }
        }

        public IEnumerable<ConnectionPointVM> ConnectionPoints
        {
            get
            {
                return _fbs.SelectMany(f => f.Inputs.Concat(f.Outputs));
            }
        }

        private ObservableCollection<SchemeItemVM> _fbs = new ObservableCollection<SchemeItemVM>();
        /// <summary>
        /// ФБ и ФБ_Runtime
        /// </summary>
        public ObservableCollection<SchemeItemVM> FBs { get { return _fbs; } }

        public event EventHandler<LoadCompletedEventArgs> LoadComplete;

        /// <summary>
        /// Iterates over copies because RemoveFb and RemoveConnectionLine change the collections.
        /// Lines left behind are removed afterwards.
        /// </summary>
        public void Unload()
        {
            foreach (var pair in _fbs.ToList())
            {
                RemoveFb(pair);
            }

            _fbs.Clear();

            foreach (var pair in _connectionLines.ToList())
            {
                RemoveConnectionLine(pair.Value);
            }

            _connectionLines.Clear();
        }

        /// <summary>
        /// A dependency property read and written through the base class's GetValue and SetValue;
        /// DoOnSetIsChanged sets it to bold while the scheme is changed.
        /// </summary>
        public FontWeight IsChangedFontWeight
        {
            get { return (FontWeight)GetValue(IsChangedFontWeightProperty); }
            set { SetValue(IsChangedFontWeightProperty, value); }
        }

        public static readonly DependencyProperty IsChangedFontWeightProperty =
            DependencyProperty.Register("IsChangedFontWeight", typeof(FontWeight), typeof(Fb32SchemeVM),
                new PropertyMetadata(FontWeights.Normal));

        public void LoadVariables(Controller root)
        {
        }

        /// <summary>
        /// For each link, the source block is the first with a matching name and, when
        /// SourceFbOrder is set, a matching Order; the output is then chosen by leg name.
        /// </summary>
        public void LoadLinks(IEnumerable<ConnectionPointVM> connpoints, Dictionary<ConnectionPointVM, Link> links)
        {
            foreach (var pair in links)
            {
                var ourPoint = pair.Key;
                var link = pair.Value;
                loadedLinkCount++;
                var srcFB = this._fbs.FirstOrDefault(c => c.Name == link.SourceFbName && (!link.SourceFbOrder.HasValue || c.Order == link.SourceFbOrder));
                if (srcFB != null)
                {
                    // SingleOrDefault throws if two outputs share the leg name; that exception
                    // reaches the try block around the call in Load.
                    var srcPoint = srcFB.Outputs.SingleOrDefault(p => p.Name == link.SourceLegName);
                    if (srcPoint != null)
                    {
                        // LinkOutput is assigned before the line is created, so it remains set
                        // even when AddConnectionLine fails.
                        ourPoint.LinkOutput = srcPoint;
                        try
                        {
                            AddConnectionLine(ourPoint, ourPoint.LinkOutput, link.PathPoints);
                        }
                        catch (ArgumentException e)
                        {
                            failedLinkCount++;
                            MessageBox.Show($"Ошибка при загрузке связи {ourPoint.LinkOutput} -> {ourPoint}: {e.Message}");
                            continue;
                        }
                    }
                    else
                        failedLinkCount++;
                }
                else
                    failedLinkCount++;
            }
        }


        /// <summary>
        /// Any change to a registered line's geometry or endpoints marks the whole scheme as
        /// changed.
        /// </summary>
        private void LineChanged(object sender, LineChangedEventArgs e)
        {
            IsChanged = true;
        }

        /// <summary>
        /// Only an Order of exactly 0 is replaced. With orders 1, 2 and 5 the new block gets 6, and
        /// the first block on an empty scheme gets 1. A null Order stays null.
        /// </summary>
        public void AddNewFB(SchemeItemVM src)
        {
            if (src != null)
            {
                if (src.Order == 0)
                {
                    src.Order = (_fbs.Count <= 0)? (double?)1 : _fbs.Max(f => f.Order) + 1;
                }

                this._fbs.Add(src);
                src.ValuableDataChanged += items_ValuableDataChanged;
                // A blank name, or one equal to the template name, is replaced by UniqueFbName.
                if (src.Name == String.Empty || src.Template.Name == src.Name)
                    src.Name = src.UniqueFbName();
            }
        }

        /// <summary>
        /// Есть ли на схеме ФБ шаблона (любой ФБ - при null): у открытой - среди её ФБ, у неоткрытой - в модели файла
        /// </summary>
        public bool UsesTemplate(FBTemplateVM template)
        {
            return IsLoaded ? _fbs.Any(f => template == null || f.Template.Id == template.Id) : Schema.UsesTemplate(template?.Id);
        }

        /// <summary>
        /// Удаляет ФБ шаблона (все ФБ - при null) вместе с их связями; схема помечается изменённой
        /// </summary>
        public void RemoveTemplateFbs(FBTemplateVM template)
        {
            if (!UsesTemplate(template))
                return;
            // The matches are snapshot with ToList because RemoveFb removes items from _fbs.
            if (IsLoaded)
                foreach (var fb in _fbs.Where(f => template == null || f.Template.Id == template.Id).ToList())
                    RemoveFb(fb);
            else
                Schema.RemoveTemplateFbs(template?.Id);
            IsChanged = true;
        }

        /// <summary>
        /// A view whose Model is not a SchemeItemVM yields null and is ignored.
        /// </summary>
        public void RemoveFb(FBTemplateView fbt)
        {
            var sivm = fbt.Model as SchemeItemVM;
            RemoveFb(sivm);
        }

        /// <summary>
        /// Each point is detached and every line touching it, as source or destination, is removed.
        /// The lines are snapshot with ToArray because removal changes the dictionary.
        /// </summary>
        private void RemoveFb(SchemeItemVM sivm)
        {
            if (sivm != null)
            {
                foreach (var pt in sivm.AllInputs.Concat(sivm.AllOutputs))
                {
                    pt.DetachAll();
                    foreach (var line in this._connectionLines.Values.Where(c => c.SourcePoint == pt || c.DestinationPoint == pt).ToArray())
                        this.RemoveConnectionLine(line);
                }
                _fbs.Remove(sivm);
                sivm.Unload();
            }
            
        }
        
        /// <summary>
        /// Swaps Order with the previous block of the same kind (runtime or not). With orders 1, 2,
        /// 3, the block at 2 gets 1 and its neighbour gets 2. A null neighbour Order becomes 0.
        /// </summary>
        public bool MoveFbOrderUp(SchemeItemVM fb)
        {
            var all = _fbs.Where(f => f.IsRuntime == fb.IsRuntime).OrderBy(f => f.Order).ToArray();
            var index = all.IndexOf(fb);
            if (index > 0)
            {
                var prev = all[index - 1];
                var val = prev.Order ?? 0;
                prev.Order = fb.Order;
                fb.Order = val;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors MoveFbOrderUp, swapping Order with the next block of the same kind. The last
        /// block returns false.
        /// </summary>
        public bool MoveFbOrderDown(SchemeItemVM fb)
        {
            var all = _fbs.Where(f => f.IsRuntime == fb.IsRuntime).OrderBy(f => f.Order).ToArray();
            var index = all.IndexOf(fb);
            if (index < all.Length - 1)
            {
                var next = all[index + 1];
                var val = next.Order ?? 0;
                next.Order = fb.Order;
                fb.Order = val;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renumbers runtime and non-runtime blocks separately from 1, with null orders sorted
        /// last. Orders 3, null and 1.5 become 2, 3 and 1. It always returns true.
        /// </summary>
        public bool ReorderFBs()
        {
            int i = 1;
            foreach (var f in _fbs.Where(f => f.IsRuntime).OrderBy(f => f.Order ?? double.MaxValue).ToArray())
            {
                f.Order = i++;
            }
            i = 1;
            foreach (var f in _fbs.Where(f => !f.IsRuntime).OrderBy(f => f.Order ?? double.MaxValue).ToArray())
            {
                f.Order = i++;
            }
            return true;
        }

        public void CompileReset()
        {
            foreach (var sivm in _fbs)
            {
                sivm.CompileReset();
            }
        }

        /// <summary>
        /// Builds a new model, so later edits don't touch it. Templates come only from blocks on
        /// the scheme, and FbTemplateComparer removes duplicates; Name is not included.
        /// </summary>
        public NewSchemeModel GetDTO()
            => new NewSchemeModel
            {
                Description = Description,
                ExecuteFrequency = ExecuteFrequency,
                SizeMemory = SizeMemory,
                Fbs = FBs.Select(fb => fb.GetDTO()).ToList(),
                Templates = FBs.Select(fb => fb.Template).Distinct(new FbTemplateComparer()).Select(fb => fb.GetDTO()).ToList(),
                LastWriteUser = Configurator.Properties.Settings.Default.UserName,
                LastWriteTime = DateTime.Now,
                ControllerType = ControllerType,
                ComName = ComName,
                BaudRate = BaudRate,
                Timeout = Timeout,
                Address = Address
            };

        public string Location { get; set; }

        public string LastWriteUser { get; set; }
        public DateTime LastWriteTime { get; set; }

        public string Title { get { return (string)GetValue(TitleProperty); } 
            set { this.SetValue(TitleProperty, value);  } }

        public static readonly DependencyProperty TitleProperty =
          DependencyProperty.Register("Title", typeof(string), typeof(Fb32SchemeVM), new PropertyMetadata(null));

        /// <summary>
        /// Отслеживаем изменения в содержимом ФБ
        /// </summary>
        /// <param name="ShemeItemPropName"></param>
        void items_ValuableDataChanged(string ShemeItemPropName)
        {
            if (IsChanged != null && !(bool)IsChanged)
            {
                IsChanged = true;
                Fire("");
            }
        }

        /// <summary>
        /// Title gets " *" and the font turns bold whenever IsChanged is true or null.
        /// </summary>
        protected override void DoOnSetIsChanged(bool? isChanged)
        {
            Title = Name + (IsChanged == false ? string.Empty : " *");
            IsChangedFontWeight = IsChanged == false ? FontWeights.Normal : FontWeights.Bold;
        }

        /// <summary>
        /// Blocks apply their changes first, then the base class handles the scheme itself.
        /// </summary>
        public override void ApplyChanges()
        {
            foreach (var item in _fbs)
            {
                item.ApplyChanges();
            }
            base.ApplyChanges();
        }

        #endregion

        #region Debugging properties

        private bool _isDebugging;
        /// <summary>
        /// The strings must match the dependent property names. When true, the debug panel shows,
        /// the frame is 650 wide and the general panel 20.
        /// </summary>
        public bool IsDebugging
        {
            get { return _isDebugging; }
            set
            {
                _isDebugging = value;
                Fire("Debugging");
                Fire("PanelDebugVisibility");
                Fire("EnabledButton");
                Fire("SizeFrameDebugging");
                Fire("SizeGeneralPanel");
                Fire("IsDesignMode");
            }
        }
        public bool IsDesignMode { get { return !IsDebugging; } }
        public Visibility Debugging
        {
            get { return !IsDebugging ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility PanelDebugVisibility
        {
            get { return !IsDebugging ? Visibility.Collapsed : Visibility.Visible; }
        }

        public GridLength SizeFrameDebugging
        {
            get { return IsDebugging ? new GridLength(650) : new GridLength(0); }
        }

        public GridLength SizeGeneralPanel
        {
            get { return IsDebugging ? new GridLength(20) : new GridLength(0); }
        }

        private bool _blockWriteActive;

        /// <summary>
        /// Notifies both properties derived from it, so the write-block banner and control enabling
        /// update together.
        /// </summary>
        public bool BlockWrite
        {
            get { return _blockWriteActive; }
            set
            {
                _blockWriteActive = value;
                Fire("BlockWriteVisibility");
                Fire(nameof(EnabledControls));
            }
        }

        public Visibility BlockWriteVisibility => BlockWrite ? Visibility.Visible : Visibility.Collapsed;

        public bool EnabledControls => !BlockWrite;

        private EControllerType _controllerType;
        /// <summary>
        /// Like the connection settings, it writes through to Schema only when the value changes.
        /// </summary>
        public EControllerType ControllerType
        {
            get { return _controllerType; }
            set
            {
                if (_controllerType != value)
                {
                    _controllerType = value;
                    Schema.ControllerType = value;
                    Fire(nameof(ControllerType));
                }

            }
        }

        #endregion

        /// <summary>
        /// Returns false for these six names and true for any other property.
        /// </summary>
        protected override bool IsValuableData(string propName)
        {
            return (propName != "Name" && propName != "Title" && propName != "Description" &&
            propName != "BlockWrite" && propName != "SizeMemory" && propName != "ExecuteFrequency");
        }

        /// <summary>
        /// An open scheme is copied from its live state; an unopened one is copied by a JSON round
        /// trip, so the copy shares no model objects. The copy starts unloaded.
        /// </summary>
        public ISchemeVM Duplicate()
        {
            NewSchemeModel schema = IsLoaded ? GetDTO() : Newtonsoft.Json.JsonConvert.DeserializeObject<NewSchemeModel>(Newtonsoft.Json.JsonConvert.SerializeObject(Schema)); // неоткрытая - копия модели файла
            return new Fb32SchemeVM(schema, this._templatesDict?.Values ?? _tmplts);
        }

        /// <summary>
        /// Обновить отображение "описаний" всех ФБ
        /// </summary>
        public void UpdateDescriptionsVisibility()
        {
            foreach (var fb in this._fbs)
            {
                fb.UpdateDescriptionVisibility();
            }
        }
    }
}
