namespace Configurator.ImportExport
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;

	using Configurator.Interfaces;
	using Configurator.Properties;
	using Configurator.NewModel;

	using Renlenor.Arm.Display;
	using Renlenor.Arm.Display.Helpers;
	using Renlenor.Arm.Display.Interfaces;
	using Renlenor.Controls.SchemeEditor;

	/// <summary>
	/// The scheme item vm.
	/// </summary>
	public class SchemeItemVM : FBTemplateVM
	{
		#region Fields

		/// <summary>
		/// InstancesCr counts constructions and InstancesDe counts finalizer runs, so Instances is
		/// the number of items not yet finalized. For example, 10 created and 7 finalized gives 3.
		/// </summary>
		public static int InstancesCr = 0;
		public static int InstancesDe = 0;
		public static int Instances { get { return InstancesCr - InstancesDe; } }

		public bool isDesigner;
		Point _topleft;

		/// <summary>
		/// The _is checked.
		/// </summary>
		private bool _isChecked;
		private string _userNote;
		private double? _order;

		#endregion

		#region Properties

		public ISchemeVM Scheme { get; set; }
		/// <summary>
		/// This runs only when the GC finalizes the object, so Unload alone does not lower
		/// Instances.
		/// </summary>
		~SchemeItemVM() { InstancesDe++; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemeItemVM"/> class.
		/// </summary>
		/// <param name="name">
		/// The name.
		/// </param>
		/// <param name="isRuntime">
		/// The is runtime.
		/// </param>
		/// <param name="minInputs">
		/// The min inputs.
		/// </param>
		/// <param name="minOutputs">
		/// The min outputs.
		/// </param>
		/// <param name="visibleInputs">
		/// The visible inputs.
		/// </param>
		/// <param name="visibleOutputs">
		/// The visible outputs.
		/// </param>
		/// <param name="color">
		/// The color.
		/// </param>
		/// <param name="fbCode">
		/// The fb code.
		/// </param>
		/// <param name="description">
		/// The description.
		/// </param>
		/// <param name="inputs">
		/// The inputs.
		/// </param>
		/// <param name="outputs">
		/// The outputs.
		/// </param>
		/// <param name="variables">
		/// The variables.
		/// </param>
		/// <param name="template">
		/// The template.
		/// </param>
		/// <param name="x">
		/// The x.
		/// </param>
		/// <param name="y">
		/// The y.
		/// </param>
		/// <param name="usernote">
		/// The usernote.
		/// </param>
		/// <param name="order">
		/// The order.
		/// </param>
		private SchemeItemVM(string name, bool isRuntime, byte minInputs, byte minOutputs, byte visibleInputs, byte visibleOutputs, Color color,
			int fbCode, string description, IEnumerable<Input> inputs, IEnumerable<Output> outputs, IEnumerable<Variable> variables, FBTemplateVM template, double x, double y, string usernote, double? order, ISchemeVM scheme)
		{
			InstancesCr++;
			if (template == null)
			{
				throw new NullReferenceException("template");
			}

			// While isDesigner is true, UniqueFbName returns the passed name unchanged, with no
			// duplicate check and no message box. It is reset at the end of the constructor.
			isDesigner = true;
			this.Template = template;
			this.TopLeft = new Point(x, y);
			this.UserNote = usernote;
			this.Order = order;
			this.Scheme = scheme;

			this.IsRuntime = isRuntime;
			this.Color = color;
			this.FbType = fbCode;
			this.Name = name;
			this.Description = description;

			// The template holds this handler until Unload removes it, which keeps this item
			// reachable from the template.
			template.PropertyChanged += Template_PropertyChanged;

			this._allInputs.Clear();
			// A null list leaves the legs empty. Duplicate relies on this and adds copied legs
			// afterwards.
			if (inputs != null)
			{
				// Only template legs produce view models, so saved inputs with no template
				// counterpart are dropped.
				var @in = from ip in template.AllInputs.OrderBy(ip => ip.Order)
						  select ip;
				var ins =
					@in.ToDictionary(ip => ip, ip =>
					{
						// Matching goes by TemplateInputId, then by name if no id matches. If
						// several share the id, they are narrowed by name. No match falls back to
						// the template's default DTO. For example, two inputs with the same id and
						// the same name throw InvalidOperationException.
						var ts = inputs.Where(input => ip.Id == input.TemplateInputId).ToList();
						if (ts.Count == 0)	
							// бывают случаи когда отсутствует id 
							// но хотелось бы восполнить отсутсвие данных данными шаблона по наименованию
						{
							ts = inputs.Where(input => ip.Name == input.Name).ToList();
							if (ts.Count == 0)
							{
								return ip.GetInputDTO();
							}
							else if (ts.Count > 1)
							{
								throw new InvalidOperationException("Не найдено однозначное соответствие между ногами фб и шаблоном");
							}
							return ts.Single();
						}
						else if (ts.Count > 1)	// маловероятно
						{
							ts = ts.Where(input => ip.Name == input.Name).ToList();
							if (ts.Count == 0)
							{
								return ip.GetInputDTO();
							}
							else if (ts.Count > 1)
							{
								throw new InvalidOperationException("Не найдено однозначное соответствие между ногами фб и шаблоном");
							}
							return ts.Single();
						}
						return ts.Single();
					});
				foreach (var vm in ins.Select(kvp => new ConnectionPointVM(this /*parent*/, kvp.Value /*dto data*/, kvp.Key /*template*/)))
				{
					this._allInputs.Add(vm);
				}
			}
			this.Fire("Inputs");

			this._allOutputs.Clear();
			if (outputs != null)
			{
				var ot = from op in template.AllOutputs.OrderBy(op => op.Order)
						 select op;
				var ous =
					ot.ToDictionary(op => op, op =>
					{
						// Outputs follow the same id-then-name matching rules as inputs.
						var ts = outputs.Where(input => op.Id == input.TemplateOutputId).ToList();
						if (ts.Count == 0)
						{
							ts = outputs.Where(output => op.Name == output.Name).ToList();
							if (ts.Count == 0)
							{
								return op.GetOutputDTO();
							}
							else if (ts.Count > 1)
							{
								throw new InvalidOperationException("Не найдено однозначное соответствие между ногами фб и шаблоном");
							}
							return ts.Single();
						}
						else if (ts.Count > 1)
						{
							ts = ts.Where(output => op.Name == output.Name).ToList();
							if (ts.Count == 0)
							{
								return op.GetOutputDTO();
							}
							else if (ts.Count > 1)
							{
								throw new InvalidOperationException("Не найдено однозначное соответствие между ногами фб и шаблоном");
							}
							return ts.Single();
						}
						return ts.Single();
					});
				foreach (var vm in ous.Select(kvp => new ConnectionPointVM(this /*parent*/, kvp.Value /*dto data*/, kvp.Key /*template*/)))
				{
					this._allOutputs.Add(vm);
				}
			}
			this.Fire("Outputs");

			this._allVariables.Clear();
			if (variables != null)
			{
				// Variables match by TemplateVariableId only. SingleOrDefault throws if two share
				// an id, and a missing one is rebuilt from the template.
				var vs = template.Variables.
					OrderBy(vb => vb.Order).
					ToDictionary(cpvm => cpvm, cpvm => variables.SingleOrDefault(variable => cpvm.Id == variable.TemplateVariableId) ??
							new Variable(cpvm.GetVariableTemplateDTO(), template.Id));

				foreach (var vm in vs.Select(kvp => new ConnectionPointVM(this /*parent*/, kvp.Value /*dto data*/, kvp.Key /*template*/)))
				{
					this._allVariables.Add(vm);
				}
			}

			// важно сделать до ApplyChanges иначе перерисовка не будет соответствовать line.position
			this.DoUpdateAllLegs();

			// The counts are set after the legs exist and after DoUpdateAllLegs. Visible counts
			// come from the saved item, not the template.
			this.MinInputs = minInputs;
			this.MinOutputs = minOutputs;
			this.InputsCount = visibleInputs;
			this.OutputsCount = visibleOutputs;

			foreach (var leg in AllLegs)
			{
				// Later leg edits mark this item as changed through legs_ValuableDataChanged.
				leg.ValuableDataChanged += legs_ValuableDataChanged;
			}
			this.isDesigner = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemeItemVM"/> class.
		/// </summary>
		/// <param name="item">
		/// The item.
		/// </param>
		/// <param name="template">
		/// The template.
		/// </param>
		public SchemeItemVM(FB item, FBTemplateVM template, ISchemeVM scheme)
			: this(item.Name, template.IsRuntime, template.MinInputs, template.MinOutputs, item.VisibleInputs, item.VisibleOutputs, template.Color, template.FbType, template.Description, item.Inputs, item.Outputs, item.Variables, template, item.PositionX, item.PositionY, item.UserNote, item.Order, scheme)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemeItemVM"/> class.
		/// </summary>
		/// <param name="fbvm">
		/// The fbvm.
		/// </param>
		public SchemeItemVM(FBTemplateVM fbvm, ISchemeVM scheme)
		{

			this.isDesigner = true;

			InstancesCr++;
			if (fbvm == null)
				throw new NullReferenceException("template");

			this.Template = fbvm;

			this.TopLeft = new Point(0, 0);

			this.Scheme = scheme;

			fbvm.PropertyChanged += Template_PropertyChanged;

			IsRuntime = fbvm.IsRuntime;
			Color = fbvm.Color;
			FbType = fbvm.FbType;
			Name = fbvm.Name;
			Description = fbvm.Description;

			// Copy input legs from the template
			this._allInputs.Clear();
			this._allInputs.AddRange(fbvm.Inputs.OrderBy(x => x.Order).Select(x => new ConnectionPointVM(this, x.GetInputTemplateDTO(), x)));
			this.Fire("Inputs");

			// Copy output legs from the template
			this._allOutputs.Clear();
			this._allOutputs.AddRange(fbvm.Outputs.OrderBy(x => x.Order).Select(x => new ConnectionPointVM(this, x.GetOutputTemplateDTO(), x)));
			this.Fire("Outputs");

			// Copy variables legs from the template
			this._allVariables.Clear();
			this._allVariables.AddRange(fbvm.Variables.OrderBy(x => x.Order).Select(x => new ConnectionPointVM(this, x.GetVariableTemplateDTO(), x)));
			this.Fire("Variables");

			// important  Update All legs before Changes line position
			this.DoUpdateAllLegs();

			this.MinInputs = fbvm.MinInputs;
			this.MinOutputs = fbvm.MinOutputs;
			// The byte cast keeps only the low 8 bits in an unchecked context. For example, 300
			// legs become 44.
			this.InputsCount = (byte)fbvm.Inputs.Count();
			this.OutputsCount = (byte)fbvm.Outputs.Count();
			this.isDesigner = false;
		}

		/// <summary>
		/// The template_ property changed.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The e.
		/// </param>
		private void Template_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var t = sender as FBTemplateVM;
			if (t == null)
			{
				return;
			}

			switch (e.PropertyName)
			{
				case "Color":
					this.Color = t.Color;
					break;

				case "Description":
					this.Description = t.Description;
					break;

				case "MinInputs":
					this.MinInputs = t.MinInputs;
					break;

				case "MinOutputs":
					this.MinOutputs = t.MinOutputs;
					break;

				case "FbType":
					this.FbType = t.FbType;
					this.Fire("FbType");
					break;

				case "InputsCount":
					// If the template has fewer inputs than this item, legs whose template leg is
					// gone are removed and the visible count is lowered to the template's.
					// Otherwise missing template legs are appended at the end.
					if (t.AllInputs.Count() < _allInputs.Count())
					{
						foreach (var item in _allInputs.ToList())
						{
							if (!t.AllInputs.Contains(item.Template))
							{
								_allInputs.Remove(item);
							}
						}
						if (t.InputsCount < InputsCount)
						{
							InputsCount = t.InputsCount;
						}
					}
					else
					{
						foreach (var tmpl in Template.AllInputs)
						{
							if (!_allInputs.Any(x => x.Template == tmpl))
							{
								_allInputs.Add(new ConnectionPointVM(this, tmpl));
							}
						}
					}
					this.Fire("Inputs");
					break;

				case "OutputsCount":
					// Outputs are reconciled with the template the same way as inputs.
					if (t.AllOutputs.Count() < _allOutputs.Count())
					{
						foreach (var item in _allOutputs.ToList())
						{
							if (!t.AllOutputs.Contains(item.Template))
							{
								_allOutputs.Remove(item);
							}
						}
						if (t.OutputsCount < OutputsCount)
						{
							OutputsCount = t.OutputsCount;
						}
					}
					else
					{
						foreach (var tmpl in Template.AllOutputs)
						{
							if (!_allOutputs.Any(x => x.Template == tmpl))
							{
								_allOutputs.Add(new ConnectionPointVM(this, tmpl));
							}
						}
					}
					this.Fire("Outputs");
					break;

				case "Inputs":
					this.Fire("Inputs");
					break;

				case "Outputs":
					this.Fire("Outputs");
					break;

				case "Variables":
					this.Fire("Variables");
					break;

				default:
					break;
			}
		}

		#endregion

		#region Designer

		public FBTemplateVM Template { get; private set; }

		public Point TopLeft
		{
			get { return _topleft; }
			set
			{
				if (_topleft != value)
				{
					_topleft = value;

					// If Visual is not itself an IPrimitive, the position goes to its nearest
					// IPrimitive ancestor.
					if (Visual != null)
					{
						FrameworkElement element = Visual;
						if (!(element is IPrimitive))
							element = element.ParentOfType<IPrimitive>().Element;
						if (element != null)
							((IPrimitive)element).TopLeft = (extPoint)_topleft;
					}
					Fire("TopLeft");
				}
			}
		}
		/// <summary>
		/// IsChanged false gives black, true gives orange, and null gives green. A new brush is
		/// created on every read.
		/// </summary>
		public override SolidColorBrush TrackingState2Color { get { return new SolidColorBrush(IsChanged != null && !(bool)IsChanged ? Colors.Black : (IsChanged != null && (bool)IsChanged ? Colors.Orange : Colors.Green)); } }


		public bool IsChecked { get { return _isChecked; } set { if (_isChecked != value) { _isChecked = value; Fire("IsChecked"); } } }
		public string UserNote { get { return _userNote; } set { _userNote = value; Fire("UserNote"); } }

		#endregion

		#region Overrides

		/// <summary>
		/// Gets the fb type.
		/// </summary>
		public override int FbType { get { return Template.FbType; } set { } }

		/// <summary>
		/// Gets a value indicating whether is runtime.
		/// </summary>
		public override bool IsRuntime { get { return Template.IsRuntime; } set { } }

		/// <summary>
		/// Gets the description.
		/// </summary>
		public override string Description { get { return Template.Description; } set { } }

		public double? Order
		{
			get { return _order; }

			set
			{
				// OrderChanged is static, so handlers hear every instance and receive the item as
				// the argument. It is raised before the "Order" notification.
				if (value != _order)
				{
					_order = value;
					OrderChanged?.Invoke(this);
					Fire("Order");
				}
			}
		}
		public static event Action<SchemeItemVM> OrderChanged;

		#endregion

		#region Methods

		/// <summary>
		/// The get dto.
		/// </summary>
		/// <returns>
		/// The <see cref="FB"/>.
		/// </returns>
		public FB GetDTO()
		{
			// BaseAddress is always empty. Positions are truncated to int, so 12.7 becomes 12.
			var result = new FB(this.Template.GetDTO())
			{
				BaseAddress = string.Empty,
				Inputs = this.AllInputs.Select(x => x.GetInputDTO()).ToList(),
				Name = this.Name,
				Order = this.Order,
				Outputs = this.AllOutputs.Select(x => x.GetOutputDTO()).ToList(),
				PositionX = (int)TopLeft.X,
				PositionY = (int)TopLeft.Y,
				TemplateId = Template.Id,
				UserNote = this.UserNote,
				Variables = this.Variables.Select(x => x.GetVariableDTO()).ToList(),
				VisibleInputs = this.InputsCount,
				VisibleOutputs = this.OutputsCount
			};
			return result;
		}

		/// <summary>
		/// The duplicate.
		/// </summary>
		/// <returns>
		/// The <see cref="SchemeItemVM"/>.
		/// </returns>
		public SchemeItemVM Duplicate(Fb32SchemeVM scheme)
		{
			// Leg lists are passed as null so the constructor builds none and the copies are added
			// below. Coordinates are truncated first, so (10.6, 3.2) becomes (10, 3).
			var result = new SchemeItemVM(Name, IsRuntime, MinInputs, MinOutputs, InputsCount, OutputsCount, Color, FbType,
				Description, null, null, null, Template, (int)TopLeft.X, (int)TopLeft.Y, UserNote, Order, scheme);
			// Each copied leg gets a fresh Guid so the duplicate shares no leg identity with the
			// source.
			result._allInputs.AddRange(_allInputs.Select(ip => new ConnectionPointVM(result, ip.GetInputDTO(), ip.Template) { Id = Guid.NewGuid() }));
			result._allOutputs.AddRange(_allOutputs.Select(op => new ConnectionPointVM(result, op.GetOutputDTO(), op.Template) { Id = Guid.NewGuid() }));
			result._allVariables.AddRange(_allVariables.Select(vp => new ConnectionPointVM(result, vp.GetVariableDTO(), vp.Template) { Id = Guid.NewGuid() }));
			// Counts are reapplied after the legs exist, then DoUpdateAllLegs refreshes them.
			result.MinInputs = this.MinInputs;
			result.MinOutputs = this.MinOutputs;
			result.InputsCount = this.InputsCount;
			result.OutputsCount = this.OutputsCount;
			result.DoUpdateAllLegs();
			return result;
		}

		public override string UniqueFbName(string value = null)
		{
			// During construction, or with no scheme, the value is returned as given.
			if (!isDesigner && Scheme != null)
			{
				var allNames = from v in Scheme.FBs where !ReferenceEquals(v, this) select v.Name;
				// A null value falls back to the template name, or to "Новый ФБ" when there is no
				// template.
				var thisName = value ?? (Template != null ? Template.Name : "Новый ФБ");

				var oldName = this.Name;
				// allNames is a deferred query, so each Contains re-enumerates Scheme.FBs,
				// excluding this item.
				if (allNames.Contains(thisName))
				{
					// Если имена совпадают, показать сообщение и предложить переименование
					if (value == this.Name || MessageBox.Show("ФБ ' " + thisName + " ' уже есть! Переименовать ?", "Повтор ФБ", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						// The first free numeric suffix wins. For example, if "Sum" and "Sum1" are
						// taken, the result is "Sum2".
						for (int id = 1; id <= int.MaxValue; id++)
						{
							var renamedThisName = thisName + id;
							if (!allNames.Contains(renamedThisName))
							{
								return renamedThisName;
							}
						}
					}
					else
					{
						// Если переименование отменено, вернуть значение имени 
						return oldName;
					}
				}
				return thisName;
			}
			return value;
		}

		/// <summary>
		/// The is valuable data.
		/// </summary>
		/// <param name="propName">
		/// The prop name.
		/// </param>
		/// <returns>
		/// The <see cref="bool"/>.
		/// </returns>
		protected override bool IsValuableData(string propName)
		{
			// These properties are display-only, so changes to them must not mark the item as
			// changed.
			return base.IsValuableData(propName) && !(propName == "TrackingState2Color") &&
				!(propName == "Visual") && !(propName == "DescriptionVisibility");
		}

		/// <summary>
		/// The legs_ valuable data changed.
		/// </summary>
		/// <param name="legPropName">
		/// The leg prop name.
		/// </param>
		private void legs_ValuableDataChanged(string legPropName)
		{
			// Only false becomes true. A null IsChanged stays null, and an already changed item
			// fires nothing.
			if (this.IsChanged != null && !this.IsChanged.Value)
			{
				this.IsChanged = true;
				this.Fire("_");
			}
		}

		/// <summary>
		/// The do on set is changed.
		/// </summary>
		/// <param name="isChanged">
		/// The is changed.
		/// </param>
		protected override void DoOnSetIsChanged(bool? isChanged)
		{
			// The tracking color depends on IsChanged, so it is refreshed whenever IsChanged is
			// set.
			this.Fire("TrackingState2Color");
		}

		/// <summary>
		/// Применить внесенные в этот FB изменения
		/// </summary>
		public override void ApplyChanges()
		{
			// Each leg commits its own changes before the item's base state is applied.
			foreach (var leg in AllLegs)
			{
				leg.ApplyChanges();
			}

			base.ApplyChanges();
		}

		public override void Unload()
		{
			// This detaches from the template so template events no longer reach an unloaded item.
			Template.PropertyChanged -= Template_PropertyChanged;
			base.Unload();
		}

		public Visibility DescriptionVisibility
		{
			get
			{
				// The setting is read on every get with no change notification, so
				// UpdateDescriptionVisibility must be called after it changes.
				if (!Settings.Default.ShowDescriptions)
				    return Visibility.Collapsed;

                return Visibility.Visible;
			}
		}

		public void UpdateDescriptionVisibility()
		{
			this.Fire("DescriptionVisibility");
		}

		#endregion
	}
}
