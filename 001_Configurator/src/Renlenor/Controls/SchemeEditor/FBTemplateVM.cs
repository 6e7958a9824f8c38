/*
 * Wraps a function block template as an editable, bindable view model for the scheme editor. A
 * TemplateFB record is unpacked into three collections of ConnectionPointVM legs (inputs, outputs
 * and variables) plus name, color, code and visible-leg counters. AllLegs is rebuilt from those
 * collections after each structural change, and removing a leg from AllLegs removes it from its
 * source collection and renumbers the remaining legs. The counters keep MinInputs ≤ InputsCount ≤
 * number of inputs (and the same for outputs), and MaxCount tracks the larger of the two visible
 * counts. GetDTO and Duplicate turn the current state back into a TemplateFB record or a new view
 * model.
 */
using System;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Renlenor.Arm.Display.Interfaces;
using Configurator.Enums;
using Configurator.Model;
using Configurator.NewModel;
using System.Windows;

namespace Renlenor.Controls.SchemeEditor
{
	/// <summary>
	/// Данные модели для вьюхи "Шаблона функционального блока"
	/// </summary>
	public class FBTemplateVM : BaseVM<FBTemplateView>
	{
		[Obsolete("Только для использования системой. За явное использование будем отрывать яйца!")]
		public FBTemplateVM() : this(new TemplateFB()) { }

		/// <summary>
		/// Delegates to the protected constructor, which always creates a new Id, then keeps the
		/// record's Id unless it is Guid.Empty.
		/// </summary>
		public FBTemplateVM(TemplateFB root)
			: this(root.Name, root.IsRuntime, root.MinInputs, root.MinOutputs, root.VisibleInputs, root.VisibleOutputs,
				 GetColor(root.ColorInt), root.Code, root.Description, root.GroupName, root.Inputs, root.Outputs, root.Variables)
		{
			Id = root.Id == Guid.Empty ? Guid.NewGuid() : root.Id; 
		}

		private string _originalName;

		/// <summary>
		/// Reads true while Name differs from the name captured at construction; assigning false
		/// makes the current Name the new baseline, and assigning true does nothing.
		/// </summary>
		public bool IsNameChanged // для сохранения в угеке 
		{
			get { return _originalName != Name; }
			set { if (!value) _originalName = Name; }
		}
		public Guid Id { get; private set; }

        /// <summary>
		/// Конструктор БФ.
		/// </summary>
		/// <param name="name">Имя БФ</param>
		/// <param name="isRuntime">Вложенный БФ или нет</param>
		/// <param name="minInputs">Минимальное количество входов</param>
		/// <param name="minOutputs">Минимальное количество выходов</param>
		/// <param name="visibleInputs">Количество входов, которые по умолчанию отображаются на странице</param>
		/// <param name="visibleOutputs">Количество выходов, которые по умолчанию отображаются на странице</param>
		/// <param name="color">Цвет ФБ</param>
		/// <param name="fbCode">Код ФБ</param>
		/// <param name="description">Описание ФБ</param>
		/// <param name="inputs">Входные ноги</param>
		/// <param name="outputs">Выходные ноги</param>
		/// <param name="variables">Переменные</param>
		/// <param name="groupName">Имя коллекции</param>
		protected FBTemplateVM(string name, bool isRuntime, byte minInputs, byte minOutputs, byte visibleInputs, byte visibleOutputs, Color color, int fbCode,
		string description, string groupName, IEnumerable<IFbLeg> inputs, IEnumerable<IFbLeg> outputs, IEnumerable<IFbLeg> variables)
        {
			Id = Guid.NewGuid();

			IsRuntime = isRuntime;
			Color = color;

			FbType = fbCode;
			Name = name;
			Description = description;

			GroupName = groupName;

			// Legs are loaded before the counters are set, because the MinInputs and InputsCount
			// setters clamp against the number of legs already present.
			_allInputs.Clear();
			if (inputs != null)
				_allInputs.AddRange(inputs.OrderBy(ou => ou.Order).Select(x => new ConnectionPointVM(this, x)));
			Fire("Inputs");

			_allOutputs.Clear();
			if (outputs != null)
				_allOutputs.AddRange(outputs.OrderBy(ou=>ou.Order).Select(x => new ConnectionPointVM(this, x)));
			Fire("Outputs");

			_allVariables.Clear();
			if(variables!=null)
			_allVariables.AddRange(variables.OrderBy(ou => ou.Order).Select(x => new ConnectionPointVM(this, x)));
			Fire("Variables");

			DoUpdateAllLegs();

			// MinInputs is set before InputsCount so that the InputsCount setter raises a smaller
			// visible count up to the minimum.
			MinInputs = minInputs;
			MinOutputs = minOutputs;

			InputsCount = visibleInputs;
			OutputsCount = visibleOutputs;

			_originalName = name;

			// регистрируемся на события 
			foreach (ConnectionPointVM point in AllLegs)
				point.PropertyChanged += legPropertyChanged;
		}

		/// <summary>
		/// Reacts only to Name or Order changes on a leg: it rebuilds AllLegs and, if another input
		/// or output already has the same name, gives the edited leg a fresh Id.
		/// </summary>
		private void legPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var leg = sender as ConnectionPointVM;
			if (leg != null)
			{
				switch (e.PropertyName)
				{
					case "Name":
					case "Order":
						DoUpdateAllLegs();
						switch (leg.Direction)
						{
							
							case Direction.In:
								// если этот Вход пытаются сделать существующим - проигнорить!
								if (_allInputs.Where(v => v.Name == leg.Name).Count()>=2)
								leg.Id = System.Guid.NewGuid();
								Fire("Inputs");
								return;

							case Direction.Out:
								// если этот выход пытаются сделать существующим - проигнорить!
								if (_allOutputs.Where(v => v.Name == leg.Name).Count()>=2)
									leg.Id = System.Guid.NewGuid();

								Fire("Outputs");
								break; // или просто - return;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Unpacks an ARGB int one byte at a time, e.g. 0xFF102030 gives A=255, R=16, G=32, B=48.
		/// </summary>
		private static Color GetColor(int colorInt){
			return Color.FromArgb((byte)(colorInt >> 24), (byte)(colorInt >> 16), (byte)(colorInt >> 8), (byte)(colorInt));
		}
		private static int GetInt(Color color){
			// Inverse of GetColor; with A≥128 the result is a negative int, which GetColor still
			// decodes correctly because each cast keeps only the low byte.
			return (color.A << 24) + (color.R << 16) + (color.G << 8) + (color.B); 
		}

		// для счётчика количества видимых ног
		private void GetMaxCount()
		{
			MaxCount = Math.Max(InputsCount, OutputsCount);
		}

		private bool _isRuntime;
		public virtual bool IsRuntime { get { return _isRuntime; }
			set { if (_isRuntime != value) _isRuntime = value; Fire(() => IsRuntime); }
		}

		/// <summary>
		/// Минимальное количество входов. Входы с номерами больше этого могут быть скрыты
		/// </summary>
		private byte _minInputs;
		public byte MinInputs {
			get { return _minInputs; }
			set {
				if (value != _minInputs)
				{
					//	Min Количество Видимых Входов
					byte maxInputsVisible = (byte)_allInputs.Count;
					if (value > maxInputsVisible)
						value = maxInputsVisible;
					
					_minInputs = value;
					Fire(() => MinInputs);
					Fire(() => Inputs);
					Fire(() => AllLegs);

					GetMaxCount();
					// Raises the visible count when the new minimum exceeds it, which also
					// recalculates MaxCount through the InputsCount setter.
					if (InputsCount < value)
                    {
						InputsCount = value;
                    }
				}
			}
		}

		/// <summary>
		/// Минимальное количество выходов. Выходы с номерами больше этого могут быть скрыты
		/// </summary>
		private byte _minOutputs;
		public byte MinOutputs {
			get { return _minOutputs; }
			set {
				if (value != _minOutputs)
				{
					// Min Количество Видимых Выходов.
					byte maxMinOutputsVisible = (byte)_allOutputs.Count;
					if (value > maxMinOutputsVisible)
						value = maxMinOutputsVisible;

					_minOutputs = value;
					Fire(() => MinOutputs);
					Fire(() => Outputs);
					Fire(() => AllLegs);
					
					// для счётчика количества видимых ног
					GetMaxCount();

					if (OutputsCount < value)
						OutputsCount = value;
				}
			}
		}
		
		/// <summary>
		/// количество входов, которые по умолчанию отображаются на странице.
		/// </summary>
		private byte _inputsCount;
		/// <summary>
		/// Returns 0 when the stored count is below the minimum, e.g. count 2 with minimum 3 reads
		/// as 0; otherwise returns the count unchanged.
		/// </summary>
		private byte CheckCount(byte count, byte mincount)
		{
			if (count == 0 || count < mincount)
				return 0;
			else
				return count;
		}
		/// <summary>
		/// Возвращает количество видимых входов.
		/// </summary>
		public byte InputsCount {
			get {
				return CheckCount(_inputsCount, MinInputs);
			}
			set {
				// Clamps to the range [MinInputs, number of inputs], e.g. MinInputs 2, five inputs
				// and value 7 stores 5.
				if (value < MinInputs)
					value = MinInputs;

				// это чтобы не сохранялись в БФ ноги которых там уже нету.
				// фактически, ноги назад вернуться не могут пока отсутствует функционал удаления.
				// удаляться ноги могут после редактирования кода или бфа-шаблона, обычно.
				if (value > _allInputs.Count)
					value = (byte)_allInputs.Count; 
				
				// Compares against the clamped getter value, not the raw field.
				if (value != InputsCount)
				{
					_inputsCount = value;
					Fire(() => InputsCount);
					Fire(() => Inputs);
					Fire(() => AllLegs);
					// для счётчика количества видимых ног
					GetMaxCount();
				}
			}
		}
		private byte _outputsCount;
		public byte OutputsCount {
			get { return CheckCount(_outputsCount, MinOutputs);}
			set {
				if (value < MinOutputs)
					value = MinOutputs;

				if (value > _allOutputs.Count)
					value = (byte)_allOutputs.Count;

				if (value != OutputsCount)
				{
					_outputsCount = value;
					Fire(() => OutputsCount);
					Fire(() => Outputs);
					Fire(() => AllLegs);

					// для счётчика количества видимых ног
					GetMaxCount();
				}
			}
		}

		/// <summary>
		/// Цвет БФ, по умолчанию прозрачный.
		/// </summary>
		private Color _backgroundColor = Colors.Transparent;

		public Color Color {
			get { return _backgroundColor; }
			set {
				if (value != _backgroundColor) {
					_backgroundColor = value;
					Fire(() => Color);
					Fire(() => ColorBrush);
				}
			}
		}
		/// <summary>
		/// A new brush is created on every read, so bindings see the current Color after the
		/// ColorBrush notification.
		/// </summary>
		public SolidColorBrush ColorBrush {
			get { return new SolidColorBrush(Color); }
		}
		private int _fbType;

		/// <summary>
		/// Код БФ.
		/// </summary>
		public virtual int FbType {
			get { return _fbType; }
			set { if (value != _fbType) {
					_fbType = value;
					Fire(() => FbType);
				}
			}
		}
		protected ObservableCollection<ConnectionPointVM> _allInputs = new ObservableCollection<ConnectionPointVM>();
		public IEnumerable<ConnectionPointVM> Inputs {
			// The visible inputs are the first InputsCount legs in Order sequence.
			get { return _allInputs.OrderBy(inp => inp.Order).Take(InputsCount); }
		}
		internal IEnumerable<ConnectionPointVM> AllInputs {
			get { return _allInputs; }
		}
		protected ObservableCollection<ConnectionPointVM> _allOutputs = new ObservableCollection<ConnectionPointVM>();
		public IEnumerable<ConnectionPointVM> Outputs {
			get { return _allOutputs.OrderBy(outp => outp.Order).Take(OutputsCount); }
		}
		internal IEnumerable<ConnectionPointVM> AllOutputs {
			get { return _allOutputs; }
		}
		protected ObservableCollection<ConnectionPointVM> _allVariables = new ObservableCollection<ConnectionPointVM>();
		/// <summary>
		/// Переменные
		/// </summary>
		public IEnumerable<ConnectionPointVM> Variables {
			// Variables are sorted by Name, not by Order.
			get { return _allVariables.OrderBy(vars => vars.Name);}
		}

		// соединения
		public ObservableCollection<ConnectionPointVM> AllLegs {
			get;
			protected set;
		}

		/// <summary>
		/// Replaces AllLegs with outputs by Order, then variables by Name, then inputs by Order;
		/// the old collection's handler is detached so that only the current collection drives
		/// removals.
		/// </summary>
		protected void DoUpdateAllLegs() {
			if (AllLegs != null)
				AllLegs.CollectionChanged -= AllLegs_CollectionChanged;
			AllLegs = new ObservableCollection<ConnectionPointVM>(
				(_allOutputs.OrderBy(p=>p.Order)).Concat(_allVariables.OrderBy(p=>p.Name)).Concat(_allInputs.OrderBy(p=>p.Order)));
			AllLegs.CollectionChanged += AllLegs_CollectionChanged;
			foreach (var leg in AllLegs)
			{
				// Detaching before attaching keeps a leg that survives several rebuilds from being
				// subscribed more than once.
				leg.ValuableDataChanged -= LegValuableDataChanged;
				leg.ValuableDataChanged += LegValuableDataChanged;
			}
			Fire(() => AllLegs);
		}

		// правка ноги (и добавленной позже) - правка шаблона или ФБ: помечает его изменённым и извещает подписчиков ValuableDataChanged
		private void LegValuableDataChanged(string legPropName)
		{
			// "_" is not one of the names excluded by IsValuableData.
			Fire("_");
		}

		/// <summary>
		/// Shifts every leg that follows the deleted position down by one, e.g. orders 0,1,2,3 with
		/// 1 deleted become 0,1,2 after 2→1 and 3→2.
		/// </summary>
		private void restoreOrder(IEnumerable<ConnectionPointVM> Legs, Int16 numDelLeg)
		{
			foreach (var Leg in Legs)
			{
				if (Leg.Order > numDelLeg) Leg.Order -= 1;
			}
		}

		/// <summary>
		/// Removing an item from AllLegs removes it from whichever source collection holds it and
		/// closes the gap in Order numbering; additions are refused because AllLegs is rebuilt from
		/// the source collections.
		/// </summary>
		private void AllLegs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (ConnectionPointVM item in e.OldItems)
				{
					if (_allInputs.Remove(item))
					{
						restoreOrder(AllInputs, item.Order);
						Fire(() => Inputs);
						Fire(() => MinInputs);
						Fire(() => InputsCount);
					}

					if (_allOutputs.Remove(item))
					{
						restoreOrder(AllOutputs, item.Order);
						Fire(() => Outputs);
						Fire(() => MinOutputs);
						Fire(() => OutputsCount);
					}

					if (_allVariables.Remove(item))
					{
						restoreOrder(Variables, item.Order);
					}
				}
			}
			else
				if (e.NewItems != null && e.NewItems.Count > 0)
					throw new InvalidOperationException("Нельзя добавлять ноги во временную коллекцию. Для этого используйте оригинальные коллекции входов, выходов и переменных!");
		}

		/// <summary>
		/// The handler is detached before AllLegs is cleared so that clearing does not run the
		/// removal logic against the already emptied source collections.
		/// </summary>
		public virtual void Unload() {
			foreach (var leg in _allInputs.Concat(_allOutputs).Concat(_allVariables))
				leg.Unload();
			_allInputs.Clear();
			_allOutputs.Clear();
			_allVariables.Clear();
			AllLegs.CollectionChanged -= AllLegs_CollectionChanged;
			AllLegs.Clear();
		}
		private string _name;
		/// <summary>
		/// Имя БФ
		/// </summary>
		public string Name {
			get { return _name; }
			set {
				if (_name != value)
				{
					// UniqueFbName is a virtual hook that returns the value unchanged here, so
					// derived types can adjust the name before it is stored.
					_name = UniqueFbName(value);
					
					Fire(() => Name);
					Fire("Caption");
				}
			}
		}

		public virtual string UniqueFbName(string value)
		{
			return value;
		}

		private string _description;
		/// <summary>
		/// Описание БФ
		/// </summary>
		public virtual string Description
		{
			// Falls back to Name when no description text is set; GetDTO saves the raw field, so
			// the fallback is not persisted.
			get {
				if (!String.IsNullOrWhiteSpace(_description))
					return _description;
				else
					return Name;
			}
			set {
				if (_description != value) {
					_description = value;
				}
				Fire(() => Description);
			}
		}

		/// <summary>
		/// Представляет максимальное количество входов и выходов из двух имеющихся.
		/// </summary>
		private int _maxCount;
		public int MaxCount
		{
			get { return _maxCount; }
			private set
			{
				if (_maxCount != value)
				{
					_maxCount = value;
					Fire(() => MaxCount);
				}
			}
		}
		public override string ToString()
		{
			return (String.IsNullOrEmpty(Name) ? GetType().Name : Name);
		}
		/// <summary>
		/// Resets compile state on every leg and drops the accumulated error text.
		/// </summary>
		public void CompileReset() {
			foreach (ConnectionPointVM leg in AllLegs)
				leg.CompileReset();
			ClearErrors();
		}
		private void ClearErrors() {
			if (HasErrors) {
				errors.Clear();
				Fire(() => Errors);
				Fire(() => HasErrors);
			}
		}
		private StringBuilder errors = new StringBuilder();
		public void LogError(string err) {
			// Each error becomes one bullet line, so Errors reads as a list and HasErrors is true
			// after the first call.
			errors.AppendFormat("• {0}{1}", err, Environment.NewLine);
			Fire(() => Errors);
			Fire(() => HasErrors);
		}
		public string Errors {
			get { return errors.ToString(); }
		}
		public bool HasErrors {
			get { return errors.Length > 0; }
		}
		public Color HasErrorsToRedOrNone {
			get {
				if (HasErrors)
					return Colors.Red;
				else
					return Colors.Transparent;
			}
		}
        /// <summary>
        /// Внутренняя функция для СХЕМЫ
        /// </summary>

        internal void DisconnectAllPoints()
		{
			// Only the visible outputs (the first OutputsCount by Order) are detached.
			foreach (var point in Outputs){
				point.DetachAll();
			}
		}
		/// <summary>
		/// Внутренняя функция для СХЕМЫ
		/// </summary>
		/// <param name="connectionPointVM"></param>
		internal void MakeVisible(ConnectionPointVM connectionPointVM)
		{
			// Raises the visible count to the leg's collection index plus one, e.g. index 4 with
			// InputsCount 3 sets InputsCount to 5; legs that are already visible leave the count
			// unchanged.
			switch (connectionPointVM.Direction)
			{
				case Direction.In:
					var iindex = _allInputs.IndexOf(connectionPointVM);
					if (InputsCount <= iindex)
						InputsCount = (byte)(iindex + 1);
					break;
				case Direction.Out:
					var oindex = _allOutputs.IndexOf(connectionPointVM);
					if (OutputsCount <= oindex)
						OutputsCount = (byte)(oindex + 1);
					break;
			}
		}

		public void AddNewInput()
		{
			// The new input gets the next Order after the current maximum, or 0 when there are no
			// inputs.
			int order=0;
			if (_allInputs.Count > 0)
				order = AllInputs.Max(m => m.Order) + 1;
			
			var templateInp = new TemplateInput()
			{
				Name = "Новый вход",
				Description = "Здесь описание входа",
				Order = (byte)order,
				DataType = Configurator.Enums.DataType.BIT,
				DefValue = Configurator.Model.Variant.EmptyValue(),
				Id = Guid.NewGuid()
			};
			// Checked before adding: if every input was visible, the new one is made visible too,
			// e.g. 3 of 3 visible becomes 4 of 4, otherwise it starts hidden.
			bool IsMax = InputsCount == AllInputs.Count();
			_allInputs.Add(new ConnectionPointVM(this, templateInp));
			_allInputs.Last().PropertyChanged += legPropertyChanged;
			if (IsMax)
				InputsCount += 1;
			Fire(() => MinInputs);
			Fire(() => InputsCount);
			DoUpdateAllLegs();
			GetMaxCount();
		}
		public void AddNewOutput()
		{
			var order = 0;
			if (_allOutputs.Count > 0)
					order = AllOutputs.Max(m => m.Order) + 1;
			var templateOut = new TemplateOutput()
			{
				Name = "Новый выход",
				Description = "Здесь описание выхода",
				Order = (byte)order,
				DataType = Configurator.Enums.DataType.BIT,
				Id = Guid.NewGuid()
			};
			bool IsMax = OutputsCount == AllOutputs.Count();
			_allOutputs.Add(new ConnectionPointVM(this, templateOut));
			_allOutputs.Last().PropertyChanged += legPropertyChanged;
			if (IsMax)
				OutputsCount += 1;
			Fire(() => MinOutputs);
			Fire(() => OutputsCount);
			DoUpdateAllLegs();
			GetMaxCount();
		}
		public void AddNewVariable()
		{
			int order=0;
			if (_allVariables.Count > 0)
				order = Variables.Max(variable => variable.Order) + 1;
			var prevar = new TemplateVariable()
			{
				Name="Новая переменная",
				DataType = Configurator.Enums.DataType.BIT,
				Id = Guid.NewGuid(),
				Order = (byte)order
			};
			_allVariables.Add(new ConnectionPointVM(this, prevar));
			_allVariables.Last().PropertyChanged += legPropertyChanged;
			DoUpdateAllLegs();
		}

		public ConnectionPointVM SelectedLeg
		{
			get { return (ConnectionPointVM)GetValue(SelectedLegProperty); }
			set { SetValue(SelectedLegProperty, value); }
		}
		public static readonly DependencyProperty SelectedLegProperty =
			DependencyProperty.Register("SelectedLeg", typeof(ConnectionPointVM), typeof(FBTemplateVM),
			new PropertyMetadata(null));
		

		public void AddExistLeg(ConnectionPointVM pointvm)
		{
			// Direction.None marks a variable; the leg keeps its own Order value and AllLegs is
			// rebuilt afterwards.
			switch (pointvm.Direction)
			{
                case Direction.In:
                    _allInputs.Add(pointvm);
                    break;
                case Direction.Out:
					_allOutputs.Add(pointvm);
                    break;
                case Direction.None:
					_allVariables.Add(pointvm);
                    break;
                default:
					throw new InvalidOperationException("Configurator: Undeclared leg type!");
			}
			pointvm.PropertyChanged += legPropertyChanged;
			DoUpdateAllLegs();
		}

		public virtual SolidColorBrush TrackingState2Color { get { return new SolidColorBrush(Colors.Black); } }

		public double? Order { get { return null; } }

		public TemplateFB GetDTO()
		{
			// Saves the raw _description and _groupName, so the Name fallback and the placeholder
			// group text are not written to the record.
			return new TemplateFB()
			{
				Inputs = AllInputs.Select(x => x.GetInputTemplateDTO()).ToList(),
				Outputs = AllOutputs.Select(x => x.GetOutputTemplateDTO()).ToList(),
				Variables = Variables.Select(x => x.GetVariableTemplateDTO()).ToList(),

				Name = Name,
				VisibleInputs = InputsCount,
				VisibleOutputs = OutputsCount,
				Code = FbType,
				ColorInt = GetInt(Color),
				Description = _description,
				Id = Id,
				IsRuntime = IsRuntime,
				MinInputs = MinInputs,
				MinOutputs = MinOutputs,
				GroupName = _groupName
			};
		}

		public FBTemplateVM Duplicate()
		{
			// Passes raw backing fields, including the unclamped visible counts, and duplicated
			// legs converted to records; the new view model receives a fresh Id from the protected
			// constructor.
			return new FBTemplateVM(
				_name,
				_isRuntime,
				_minInputs,
				_minOutputs,
				_inputsCount,
				_outputsCount,
				Color,
				FbType,
				_description,
				_groupName,
				this._allInputs.Select(i => i.Duplicate().GetInputTemplateDTO()),
				this._allOutputs.Select(o => o.Duplicate().GetOutputTemplateDTO()),
				this._allVariables.Select(v => v.Duplicate().GetVariableTemplateDTO())
				);
		}
		public string Location {
			get; set;
		}
		// Не помечать как валидное изменение, если это просто список ошибок
		protected override bool IsValuableData(string propName) {
			// Error-list notifications are classified as not valuable, so logging or clearing
			// errors is not treated as an edit to the template.
			return propName != "Errors" && propName != "HasErrors";
		}

        /// <summary>
        /// внутренняя функция для Вью
        /// </summary>
        public bool RemoveLeg(ConnectionPointVM leg)
		{
			// Removes the leg directly from its source collection and rebuilds AllLegs; unlike
			// removal through AllLegs, the remaining legs keep their Order values.
			switch(leg.Direction){
				case Direction.In:
					if (_allInputs.Remove(leg)){
						DoUpdateAllLegs();
						Fire(() => AllInputs);
						Fire(() => Inputs);
						Fire(() => InputsCount);
						return true;
					}
					break;
				case Direction.Out:
					if (_allOutputs.Remove(leg)){
						DoUpdateAllLegs();
						Fire(() => AllOutputs);
						Fire(() => Outputs);
						Fire(() => OutputsCount);
						return true;
					}
					break;
				case Direction.None:
					if (_allVariables.Remove(leg)){
						DoUpdateAllLegs();
						Fire(() => Variables);
						return true;
					}
					break;
			}
			return false;
		}

		private string _groupName;
		public string GroupName{
			// A null group reads as the placeholder text, while the field itself stays null.
			get {return _groupName??"<без группы>";}
			set{ 
				if (_groupName!=value) {
					_groupName = value;
					Fire(() => GroupName);
				}
			}
		}
	}
}
