/*
 * Models one connection leg of a function block: an input, an output or a variable. The leg lives
 * either on a template, where _template is null, or on a scheme item, where it mirrors a template
 * leg and follows that leg's changes through PropertyValueChanged. Constructors fill the point
 * from an IFbLeg DTO or from a template point, and the Get...DTO methods turn it back into Input,
 * Output, Variable or Template* objects. Direction, data type, array size and the link to an
 * upstream output are folded into one FBValueType (_vt), whose register type decides
 * constant-versus-linked behaviour. The preferred address is held in two forms, plain and Modbus,
 * and ParsePA keeps both forms and their derived page and value in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Renlenor.Arm.Display.Helpers;
using Renlenor.Controls;
using System.Windows.Media;
using Configurator.Collections;
using Configurator.Enums;
using Configurator.Model;
using Configurator.NewModel;
using Configurator.Properties;
using Renlenor.Arm.Display.Interfaces;
using Renlenor.Interfaces;
using System.Text.RegularExpressions;
using Configurator.ImportExport;

namespace Renlenor.Controls.SchemeEditor
{
	public class ConnectionPointVM : PointVM
	{
		/// <summary>
		/// Function block that owns this leg; its Name feeds SelfNameString and ToString, and its
		/// Id becomes the parent id in instance DTOs.
		/// </summary>
		FBTemplateVM _owner;
		/// <summary>
		/// Template leg this instance mirrors; null for a leg that is itself part of a template,
		/// and GetDTO uses this to choose instance or template DTOs.
		/// </summary>
		ConnectionPointVM _template;
		/// <summary>
		/// Output this input draws its value from; only an In point may hold one, and a non-null
		/// value switches the register type from Const to Input.
		/// </summary>
		ConnectionPointVM _linkOutput;

		string _name;
		Direction _direction;
		string _description;
		Variant _defaultValue;
		string _preferredAddress, _preferredAddressModbus;
		string _humanName;
		Variant _currentValue;
		/// <summary>
		/// Register type, data type and array length combined; UpdateVT, ArraySize and the
		/// LinkOutput setter write to it, and DataSize, PacketDataSize and IsArray read from it.
		/// </summary>
		FBValueType _vt = default(FBValueType);
		ushort _arraySize;
		ushort _maxArraySize;
		/// <summary>
		/// Kept sorted by the type names' text; when it is non-empty, the DataType setter only
		/// accepts members of this list.
		/// </summary>
		List<DataType> _acceptableDataTypes = null;
		short _order;
		ushort _netVarOrder;
		bool _isStored;
		DataType _dataType;
		bool _isMdbCorrect = true;
		/// <summary>
		/// Group 1 is an optional page prefix of non-digit characters before a colon, and group 2
		/// is the digit run; "P:10" gives page "P" and index 10, while "10" gives an empty page.
		/// </summary>
		static Regex addressRegex = new System.Text.RegularExpressions.Regex(@"(?:([^\d]+):)?([\d]+)");

		public ConnectionPointVM Template { get { return this._template; } }

		private ConnectionPointVM(Guid id, 
		                          Direction direction,
		                          FBTemplateVM owner, 
		                          byte flags, 
		                          IEnumerable<DataType> allowedTypes, 
		                          ushort maxArrSize,
		                          ushort order)
		{
			// Checked before anything else, because the owner's PropertyChanged event is
			// subscribed a few lines below.
			if (owner == null)
				throw new ArgumentNullException("ConnectionPointVM._owner");

			Id = id;
			Direction = direction;
			this._owner = owner;
			this._owner.PropertyChanged += _owner_PropertyChanged;
			// Allowed types and the maximum array size must be set before any derived constructor
			// assigns DataType or ArraySize; otherwise those setters would clamp against an empty
			// list and a maximum of 0.
			AcceptableDataTypes = allowedTypes;
			MaxArraySize = maxArrSize;
			Fire("HasArraySize");
			Fire("MaxArraySize");
			Order = (short)order;
			UpdateVT(direction);

			// Only outputs get flags: the flags byte is split into eight FlagItemVM, one per bit,
			// so 0x02 marks only bit 1 as set.
			if (Direction == Direction.Out)
			{
				List<FlagItemVM> l = new List<FlagItemVM>();
				for (int i = 0; i < 8; i++)
					l.Add(new FlagItemVM { BitNumber = i, FlagName = this.GetFlagName(i), IsSet = (flags & (1 << i)) == (1 << i) });
				FlagsModel = l;

				// Raises FlagsModel and FlagsString again whenever a single flag checkbox changes
				// inside the collection.
				_flagsModel.CollectionItemPropertyChanged += _flagsModel_CollectionItemPropertyChanged;
			}
		}

		void _owner_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The owner's name is part of SelfNameString, so a rename of the block has to refresh
			// that string for bindings.
			if (e.PropertyName == "Name")
				this.Fire("SelfNameString");
		}

		public ConnectionPointVM(SchemeItemVM owner, IFbLeg source, ConnectionPointVM template)
			: this(source.Id, template.Direction, owner, source.Flags, template.AcceptableDataTypes, template.MaxArraySize,
			       (ushort)template.Order)
		{
			if (template == null)
				throw new NullReferenceException("ConnectionPointVM._template");

			// Subscribing to the template lets renames, type changes and order changes on the
			// template flow into this instance; Unload removes the subscription.
			this._template = template;
			this._template.PropertyValueChanged += template_PropertyValueChanged;

			Description = source.Description;

			// Each DTO kind fills different fields: inputs carry a default value, while outputs
			// and variables carry a preferred address and a stored flag.
			if (source is Input)
			{
				DefaultValue = (((source as Input).DefaultValue) ?? (string) new Variant(null));
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
			}

			if (source is Output)
			{
				// The false flag makes UpdateAddresses treat the value as a plain address, not a
				// Modbus one.
				UpdateAddresses(source.PreferedAddress, false);
				IsStored = (source as Output).IsStoredRegister;
				Fire("IsStored");
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
				HumanName = (source as Output).HumanName;
				NetVarOrder = (ushort)(source as Output).NetVarOrder;
			}

			if (source is Variable)
			{
				UpdateAddresses(source.PreferedAddress, false);
				IsStored = (source as Variable).IsStoredRegister;
				Fire("IsStored");
				// For a Variable source, size, name and type are taken from the template leg
				// rather than from the DTO.
				ArraySize = template.ArraySize;
				Name = template.Name;
				DataType = template.DataType;
			}

			if (source is TemplateInput)
			{
				DefaultValue = ((source as TemplateInput).DefValue) ?? new Variant(null);
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
			}

			if (source is TemplateOutput)
			{
				UpdateAddresses(source.PreferedAddress, false);
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
			}

			if (source is TemplateVariable)
			{
				UpdateAddresses(source.PreferedAddress, false);
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
			}

			// Runs last, because the register type and the array length depend on the DataType and
			// ArraySize values set above.
			this.UpdateVT(template.Direction);
		}

		private void template_PropertyValueChanged(object sender, PropertyOldValueChanged e)
		{
			ConnectionPointVM t = sender as ConnectionPointVM;
			if (t != null)
			{
				switch (e.PropertyName)
				{
						case "Name":
						// The instance follows a template rename only while its own name still
						// equals the template's old name, so an instance that was renamed on its
						// own keeps its name.
						if (Name == e.OldValue.ToString())
							this.Name = e.NewValue.ToString();
						break;

						// The allowed-types list is resynchronised in three steps: add types the
						// template gained, drop types it no longer has, then move DataType to the
						// first remaining type if the current one is no longer allowed.
						case "AcceptableDataTypes":
						if (this.Direction != Direction.None)
						{
							if (this.AcceptableDataTypes == null)
								this._acceptableDataTypes = new List<DataType>();
							if (this.Template._acceptableDataTypes != null)
							{
								foreach (var dt in this.Template.AcceptableDataTypes)
								{
									if (!this.AcceptableDataTypes.Contains(dt))
									{
										this.AddAcceptableDataType(dt);
									}
								}
							}
							// ToList takes a copy, because RemoveAcceptableDataType changes the
							// list while the loop walks it.
							foreach (var dat in this.AcceptableDataTypes.ToList())
							{
								if (this.Template._acceptableDataTypes == null || !this.Template.AcceptableDataTypes.Contains(dat))
									this.RemoveAcceptableDataType(dat);
							}
							if (this.AcceptableDataTypes != null
							    && this.AcceptableDataTypes.Any()
							    && !this.AcceptableDataTypes.Contains(this.DataType))
							{
								this.DataType = this.AcceptableDataTypes.First();
							}
						}
						break;

						case "DataTypeString":
						// As with Name, the data type follows the template only when the instance
						// still had the template's previous type.
						if (this.DataTypeString == e.OldValue.ToString())
							this.DataTypeString = e.NewValue.ToString();
						break;

						case "Order":
						// The field is written directly, so no Order change event is raised again
						// from this instance.
						this._order = (short)e.NewValue;
						break;
				}
			}
		}

		/// <summary>
		/// Detaches this instance from its template's change events; call it when the point is
		/// discarded so the template stops updating it.
		/// </summary>
		internal void Unload()
		{
			if (this._template != null)
				this._template.PropertyValueChanged -= template_PropertyValueChanged;
		}

		public ConnectionPointVM(FBTemplateVM owner, IFbLeg source)
			: this(source.Id, source.Direction, owner, source.Flags, source.AcceptableDataTypes, Math.Max(source.MaxArraySize, (ushort)1),
			       (ushort)source.Order)
		{
			// Template legs must not have a scheme item as owner; that case throws
			// InvalidOperationException.
			if (owner is SchemeItemVM)
				throw new InvalidOperationException("Нельзя давать в конструктор шаблона экземпляр ноги!");
			this._template = null;
			Description = source.Description;

			if (source is TemplateInput)
			{
				DefaultValue = ((source as TemplateInput).DefValue) ?? new Variant(null);
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
			}


			if (source is TemplateOutput)
			{
				PreferredAddress = (source as TemplateOutput).PreferedAddress;
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
			}


			if (source is TemplateVariable)
			{
				PreferredAddress = (source as TemplateVariable).PreferedAddress;
				ArraySize = source.ArraySize;
				Name = source.Name;
				DataType = source.DataType;
			}

			this.UpdateVT(source.Direction);
		}

		/// <summary>
		/// Конструктор дубляжа на основе шаблонной ноги
		/// </summary>
		public ConnectionPointVM(SchemeItemVM owner, ConnectionPointVM template)
			: this(Guid.NewGuid(), template.Direction, owner, 0, template.AcceptableDataTypes, template.MaxArraySize, (ushort)template.Order)
		{
			// Builds a fresh instance leg from a template leg: a new Guid, flags byte 0 (so every
			// output flag starts cleared), and copies of the template's values.
			this._template = template;
			Description = template.Description;
			DefaultValue = template.DefaultValue ?? new Variant(null);
			ArraySize = template.ArraySize;
			Name = template.Name;
			DataType = template.DataType;
			PreferredAddress = template.PreferredAddress;

			// Fire is called again after IsStored; the setter itself only notifies when the value
			// changes.
			IsStored = template.IsStored;
			Fire("IsStored");

			this.UpdateVT(template.Direction);

			this._template.PropertyValueChanged += template_PropertyValueChanged;
		}

		void UpdateVT(Direction dir)
		{
			switch (dir)
			{
					case Direction.None:
					this._vt.RegisterType = RegType.Variable;
					this._vt.DataType = this.DataType;
					break;
					case Direction.In:
					// For an input, the register type is Const while nothing is linked and Input
					// once LinkOutput is set.
					_vt.RegisterType = LinkOutput == null ? RegType.Const : RegType.Input;
					_vt.ArrayLen = ArraySize;
					this._vt.DataType = this.DataType;
					break;
					case Direction.Out:
					_vt.RegisterType = RegType.Output;
					_vt.ArrayLen = ArraySize;
					this._vt.DataType = this.DataType;
					break;

				default: 
					_vt.RegisterType = RegType.Const;
					this.DataType = DataType.Unhandled;
					break;
			}
			Fire("Direction");
		}

		public ConnectionPointVM LinkOutput
		{
			get
			{
				return this._linkOutput;
			}
			set
			{
				// Rejects a link that is not input-to-output: the caller gets a message box and
				// the old link stays. Assigning null to an In point passes, which is how links are
				// cleared.
				if ((value != null && value.Direction != Direction.Out) || Direction != Direction.In)
				{
					MessageBox.Show("Можно связывать только входы с выходами и никак иначе.");
					return;
				}

				if (this._linkOutput != value)
				{
					// Unhooks from the previous output so its renames no longer update this
					// input's LinkedOutputString.
					if (this._linkOutput != null)
						this._linkOutput.PropertyChanged -= this.LinkOutput_PropertyChanged;
					this._linkOutput = value;
				}
				// Recomputes the register type in the same way as UpdateVT. For an In point this
				// switches between Const and Input, which changes DefValueVisibility.
				if (this._direction == Direction.In)
				{
					if (this._linkOutput == null)
						_vt.RegisterType = RegType.Const;
					else
						_vt.RegisterType = RegType.Input;
				}
				else if (this.Direction == Direction.Out)
				{
					_vt.RegisterType = RegType.Output;
				}
				else if (this.Direction == Direction.None)
					_vt.RegisterType = RegType.Variable;

				if (this._linkOutput != null)
						this._linkOutput.PropertyChanged += this.LinkOutput_PropertyChanged;
				// Visibility and linked-name notifications are sent through
				// Configurator.App.DoItSync.
				Configurator.App.DoItSync(() =>
				             	{
				             		this.Fire("DefValueVisibility");
				             		this.Fire("LinkedOutputString");
				             		this.Fire("LinkVisibility");
				             		this.Fire("LinkedOutputString");
				             	});
			}
		}

		private void LinkOutput_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only a rename of the linked output matters here, since it changes the text shown for
			// the link.
			if (e.PropertyName == "SelfNameString")
				this.Fire("LinkedOutputString");
		}

		public Guid Id { get; set; }

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (value != _name)
				{
					string old = _name;
					_name = value;
					// ChangeValue reports old and new values, which the rename-following logic in
					// template_PropertyValueChanged compares.
					this.ChangeValue("Name", old, value);
					this.Fire("SelfNameString");
				}
			}
		}

		public override Direction Direction
		{
			get
			{
				return _direction;
			}
			protected set
			{
				if (_direction != value)
				{
					_direction = value;
					Fire("Direction");
				}
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				if (_description != value)
				{
					_description = value;
					Fire("Description");
				}
			}
		}

		public string PointType
		{
			get
			{
				switch (this._direction)
				{
						case Direction.In: return "Вход";
						case Direction.Out: return "Выход";
						case Direction.None: return "Переменная";
					// Any direction other than In, Out or None falls through to this fixed text.
					default: return "Агггррх!";
				}
			}
		}

		public Variant DefaultValue
		{
			get
			{
				return _defaultValue;
			}
			set
			{
				this._defaultValue = value;
				Fire("DefaultValue");
				Fire("DefaultValue2Str");
			}
		}

		public string DefaultValue2Str
		{
			get
			{
				if (DefaultValue != null)
				{
					return DefaultValue.AsString;
				}
				else
					return null;
			}
			set
			{
				// When DefaultValue is null this setter does nothing, so a value can only be
				// edited after a Variant has been assigned.
				if (DefaultValue != null && DefaultValue.AsString != value)
				{
					DefaultValue = new Variant(value);
					Fire("DefaultValue2Str");
				}
			}
		}

		public Visibility DefValueVisibility
		{
			get
			{
				// The default value is only shown while the register type is Const, that is, for
				// an unlinked input.
				return RegisterType == RegType.Const ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public bool HasPreferredAddress
		{
			get
			{
				// Only outputs and variables have a preferred address; inputs take their value
				// from a link or from a default value.
				return this._direction == Direction.Out || this._direction == Direction.None;
			}
		}

		public Visibility HasPreferredAddress2Visibility
		{
			get
			{
				return HasPreferredAddress ? Visibility.Visible : Visibility.Hidden;
			}
		}

		public string PreferredAddress
		{
			get
			{
				return _preferredAddress;
			}
			set
			{
				UpdateAddresses(value, false);
				
			}
		}

		/// <summary>
		/// Writing either address form goes through UpdateAddresses with the matching flag, which
		/// recomputes the other form.
		/// </summary>
		public string PreferredAddressModbus { get { return this._preferredAddressModbus; } set { this.UpdateAddresses(value, true); } }

		public bool IsModbusAddressCorect
		{
			get
			{
				return this._isMdbCorrect;
			}
			set
			{
				this._isMdbCorrect = value;
				this.Fire("IsModbusAddressCorect");
				this.Fire("ModbusAddressCorectnessBrush");
			}
		}

		public Brush ModbusAddressCorectnessBrush
		{
			get
			{
				if (!this._isMdbCorrect)
				{
					// Orange signals that IsModbusAddressCorect is false, for example an odd plain
					// address. A new brush is created on every read.
					return new SolidColorBrush(System.Windows.Media.Colors.Orange);
				}
				else
				{
					return new SolidColorBrush(System.Windows.Media.Colors.White);
				}
			}
		}

		private void UpdateAddresses(string addressString, bool isModbus)
		{
			// Nothing happens when the written form already equals the stored one. On bad input a
			// message box appears and both stored address strings stay unchanged, but the address
			// notifications are still raised.
			if((isModbus && this._preferredAddressModbus != addressString) || (!isModbus && this._preferredAddress != addressString))
			{
				if (!ParsePA(addressString, isModbus))
					MessageBox.Show("Неправильный формат адреса!");
				Fire("PreferredAddress");
				Fire("PreferredAddressModbus");
				Fire("HasPreferredAddress");
				Fire("PreferredAddressPage");
				Fire("PreferredAddressValue");
			}
		}

		bool ParsePA(string addr, bool isModbus)
		{
			// Null or empty clears both address forms, the page, the value and Adress, and counts
			// as valid.
			if (string.IsNullOrEmpty(addr))
			{
				PreferredAddressPage = null;
				PreferredAddressValue = null;
				this._preferredAddressModbus = null;
				this._preferredAddress = null;
				Adress = null;
				return true;
			}

			var m = addressRegex.Match(addr);
			ushort idx;

			// The regex is not anchored, so the first prefix-and-digits match found in the text is
			// used. Text with no digits fails TryParse and returns false.
			if (ushort.TryParse(m.Groups[2].Value, out idx))
			{

				PreferredAddressPage = m.Groups[1].Value;
				
				SchemeItemVM schemeItemVM = this.FB as SchemeItemVM;
				// Offset added to or removed from unpaged Modbus addresses: 768 for a Mega12
				// controller and 512 for other controllers on a scheme. It is 0 when the owner is
				// not a SchemeItemVM or has no scheme, as for template legs.
				ushort minOtherExceptArchive = schemeItemVM != null && schemeItemVM.Scheme != null ?(schemeItemVM.Scheme.ControllerType == EControllerType.Mega12 ? (ushort)768: (ushort)512): (ushort)0;
				if (isModbus)
				{
					// An unpaged Modbus address below the offset is rejected; with a Mega12
					// offset, "100" fails, but PreferredAddressPage has already been set to empty.
					if (string.IsNullOrEmpty(PreferredAddressPage) && idx < minOtherExceptArchive)
						return false;
					
					// Modbus to plain: unpaged "773" on Mega12 gives (773-768)*2 = 10, and paged
					// "P:5" gives "P:10". The cast to ushort keeps only the low 16 bits of the
					// product.
					ushort adr = (ushort)((string.IsNullOrEmpty(PreferredAddressPage) ? (idx - minOtherExceptArchive) : idx) * 2);
					
					PreferredAddressValue = adr;
					IsModbusAddressCorect = true;
					_preferredAddress = (string.IsNullOrEmpty(PreferredAddressPage) ? adr.ToString() : PreferredAddressPage + ":" + adr.ToString());
					_preferredAddressModbus = addr;
				}
				else
				{
					PreferredAddressValue = idx;
					
					_preferredAddress = addr;
					
					
					// Plain to Modbus halves the index: "10" gives 5, plus 768 on Mega12, so
					// "773". "11" also floors to 5 but marks the address as not Modbus-correct.
					double halfIdx = idx / 2.0;
					var modbusIdx = (ushort)Math.Floor(halfIdx);
					
					IsModbusAddressCorect = halfIdx == modbusIdx;

					modbusIdx += string.IsNullOrEmpty(PreferredAddressPage) ? minOtherExceptArchive : (ushort)0;
					_preferredAddressModbus = (string.IsNullOrEmpty(PreferredAddressPage) ? modbusIdx.ToString() : PreferredAddressPage + ":" + modbusIdx.ToString());
				}
				
				// Adress is set to the plain numeric value in both directions, without the page.
				Adress = PreferredAddressValue;
				
				return true;
			}
			else
			{
				
				return false;
			}
		}

		public string PreferredAddressPage { get; private set; }
		public ushort? PreferredAddressValue { get; set; }

		public string HumanName
		{
			get
			{
				return _humanName;
			}
			set
			{
				_humanName = value;
				Fire("HumanName");
			}
		}

		public bool HasArraySize
		{
			get
			{
				// A maximum of 1 means a scalar leg, so the array size field is hidden.
				return _maxArraySize > 1;
			}
		}

		public Visibility HasArraySize2Visibility
		{
			get
			{
				return this.HasArraySize ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		



		public Variant CurrentValue
		{
			get
			{
				return _currentValue;
			}
			set
			{
				if (this._currentValue != value)
				{
					_currentValue = value;
					Fire("CurrentValue");
				}
			}
		}

		public ushort? Adress { get; set; }

		public ushort ArraySize
		{
			get
			{
				return _arraySize;
			}
			set
			{
				// Clamped into 1..MaxArraySize: with a maximum of 4, writing 0 stores 1 and
				// writing 9 stores 4. The result is copied into _vt as well.
				if (value < 1)
					_arraySize = 1;
				else if (value > _maxArraySize)
					_arraySize = _maxArraySize;
				else
					_arraySize = value;

				this._vt.ArrayLen = _arraySize;

				Fire("ArraySize");
			}
		}

		public string ArraySize2Str
		{
			get
			{
				return ArraySize.ToString();
			}
			set
			{
				ushort res;
				// Text that does not parse as a ushort, such as "-1" or "abc", is ignored, and the
				// previous size stays.
				if (value != null && UInt16.TryParse(value, out res))
				{
					ArraySize = res;
				}
			}
		}

		public Visibility ArraySizeVisibility
		{
			get
			{
				return MaxArraySize <= 1 ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public ushort MaxArraySize
		{
			get
			{
				return _maxArraySize;
			}
			set
			{
				// A maximum below 1 is raised to 1. ArraySize is not re-clamped here, so a larger
				// current size stays until it is next written.
				_maxArraySize = value < 1 ?(ushort) 1: value;
				Fire("ArraySizeVisibility");
			}
		}


		public IEnumerable<DataType> AcceptableDataTypes
		{
			get
			{
				return _acceptableDataTypes;
			}
			set
			{
				List<DataType> old = null;
				if (value != null)
				{
					old = _acceptableDataTypes;
					// Stored as a copy sorted by type name, so First() elsewhere means the
					// alphabetically first allowed type.
					this._acceptableDataTypes = value.OrderBy(dt => dt.ToString()).ToList();
				}
				else
					this._acceptableDataTypes = null;
				
				ChangeValue("AcceptableDataTypes", old, value);
				
				Fire("CanChooseDataType2Visibility");
				Fire("CanChooseDataType2VisibilityInverted");
			}
		}

		public short Order
		{
			get { return this._order; }
			// Old value is passed as null; the template listener only reads the new value for
			// Order.
			set { if (this._order != value) { this._order = value; this.ChangeValue("Order", null, value); } }
		}
		
		public ushort NetVarOrder
		{
			get { return this._netVarOrder; }
			set { if (this._netVarOrder != value) { this._netVarOrder = value; this.ChangeValue("NetVarOrder", null, value); } }
		}

		public bool IsConst
		{
			get
			{
				return this.RegisterType == RegType.Const;
			}
		}

		public Visibility IsConst2Visibility
		{
			get
			{
				return this.IsConst ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public bool CanChooseDataType
		{
			get
			{
				return AcceptableDataTypes != null && AcceptableDataTypes.Count() > 1;
			}
		}

		public Visibility CanChooseDataType2Visibility
		{
			get
			{
				return CanChooseDataType ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		public Visibility CanChooseDataType2VisibilityInverted
		{
			get
			{
				return CanChooseDataType ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public bool IsStored { get { return _isStored; } set { if (_isStored != value) { _isStored = value; Fire("IsStored"); } } }

		#region PointVM members



		/// <summary>
		/// Inputs attach to outputs and outputs to inputs, while Any attaches to anything. A None
		/// point (a variable) only attaches to an Any point.
		/// </summary>
		public override bool CanAttach(PointVM pt)
		{
			if (pt == null)
				return false;
			if (this.Direction == Direction.In)
				return pt.Direction == Direction.Out || pt.Direction == Direction.Any;
			if (this.Direction == Direction.Out)
				return pt.Direction == Direction.In || pt.Direction == Direction.Any;
			return pt.Direction == Direction.Any || Direction == Direction.Any;
		}

		/// <summary>
		/// Called with the point at the other end and an optional existing line. For an input, an
		/// existing link is dropped first, so an input keeps one source.
		/// </summary>
		protected override LineVM AttachInternal(PointVM pt, LineVM line)
		{
			ConnectionPointVM cpt = pt as ConnectionPointVM;
			DragPointVM dpt = null;
			if (cpt == null)
				dpt = pt as DragPointVM;
			if (this.Direction == Direction.In)
			{
				if (cpt != null || dpt != null)
				{
					DetachAll();
					// A drag point is not a ConnectionPointVM, so cpt is null here and the input
					// is left unlinked while the line is being dragged.
					LinkOutput = cpt;
					MakeVisible();
					pt.MakeVisible();

					// The line runs from the other point to this input, so the source comes first
					// on the line.
					return line ?? new LineVM((PointVM)cpt ?? dpt, this);
				}
			}
			return line ?? new LineVM(this, pt);
		}

		internal override void MakeVisible()
		{
			if (this._owner != null)
				this._owner.MakeVisible(this);
		}

		public FBTemplateVM FB { get { return this._owner; } }

		protected override bool DetachInternal(PointVM pt)
		{
			ConnectionPointVM cpt = pt as ConnectionPointVM;

			// Detaching an input succeeds only for the output it is linked to, and it clears the
			// link. Detaching an output always succeeds, and any other case returns false.
			if (this.Direction == Direction.In && cpt != null && this.LinkOutput == cpt)
			{
				LinkOutput = null;
				return true;
			}
			else if (this.Direction == Direction.Out)
				return true;

			return false;
		}

		public override string ToString()
		{
			// Produces "RegType at #Idx:address - OwnerName+Name = DataType[ArrayLen] (DataSize
			// bytes)". The owner's name and the leg's name are joined with no separator.
			return string.Format("{5} at #{4}.{6} - {0} = {1}[{2}] ({3} bytes)"
				, _owner.Name + Name, _dataType, _vt.ArrayLen, _vt.DataSize, Idx, _vt.RegisterType,
				(!String.IsNullOrEmpty(this.PreferredAddress) ? ":" + this.PreferredAddress : ""));
		}

		/// <summary>
		/// Sends the old/new value event first and then the plain property notification.
		/// </summary>
		void ChangeValue(string propName, object oldValue, object newValue)
		{
			FireOfValue(propName, oldValue, newValue);
			Fire(propName);
		}

		#endregion

		/// <summary>
		/// Index assigned to this leg outside this class; CompileReset sets it back to null, and
		/// ToString prints it.
		/// </summary>
		public ushort? Idx = null;

		/// <summary>
		/// Сбрасывает Idx для перерасчета при следующей компиляции
		/// </summary>
		public void CompileReset()
		{
			this.Idx = null;
		}

		public ushort DataSize
		{
			get
			{
				return _vt.DataSize;
			}
		}

		public RegType RegisterType
		{
			get
			{
				return _vt.RegisterType;
			}
		}

		public DataType DataType
		{
			get
			{
				return _dataType;
			}
			set
			{
				DataType old = this._dataType;
				// When an allowed list exists, a value outside it is replaced by the list's first
				// entry instead of being rejected.
				if (_acceptableDataTypes != null && _acceptableDataTypes.Any())
				{
					if (_acceptableDataTypes.Contains(value))
						_dataType = value;
					else
						_dataType = _acceptableDataTypes.First();
				}
				else
					_dataType = value;
				// Refreshes _vt with the new type. The change is reported as "DataTypeString", the
				// name template listeners watch for.
				UpdateVT(Direction);
				ChangeValue("DataTypeString", old, _dataType);
				Fire("DataSize");
			}
		}

		public string DataTypeString
		{
			get { return DataType.ToString(); }
			// Text that is not a DataType name is ignored.
			set { DataType dt; if (Enum.TryParse<DataType>(value, out dt)) DataType = dt; }
		}

		public int PacketDataSize
		{
			get
			{
					return this._vt.PacketDataSize;
			}
		}

		public bool IsArray
		{
			get
			{
				return _vt.IsArray;
			}
		}

		public FBValueType ValueType { get { return this._vt; } }

		public Direction GetDirection()
		{
			return this._direction;
		}

		public void AddAcceptableDataType(DataType dt)
		{
			// Variables (Direction.None) keep their allowed list unchanged through this method.
			if (this._direction != Direction.None)
			{
				if (this._acceptableDataTypes == null)
					this._acceptableDataTypes = new List<DataType>();
				if (!this._acceptableDataTypes.Contains(dt))
				{
					this._acceptableDataTypes.Add(dt);
					ChangeValue("AcceptableDataTypes", null, dt.ToString());
				}
				// Re-sorts after each add so that the first entry stays the alphabetically first
				// type name.
				this._acceptableDataTypes = this._acceptableDataTypes.OrderBy(dat => dat.ToString()).ToList();
			}
		}

		public void RemoveAcceptableDataType(DataType dt)
		{
			if (this._acceptableDataTypes != null && this._acceptableDataTypes.Contains(dt))
				this._acceptableDataTypes.Remove(dt);
			// If the removed type was the current one, DataType moves to the first remaining
			// allowed type.
			if(this.AcceptableDataTypes.Any()
				&& this.Direction != Direction.None
				&& this.DataType == dt)
			{
				this.DataType = this._acceptableDataTypes.First();
			}
			ChangeValue("AcceptableDataTypes", null, dt.ToString());
		}

		/// <summary>
		/// Picks the DTO kind from the direction and from whether this is an instance (_template
		/// set) or a template leg. Any other direction throws NotImplementedException.
		/// </summary>
		IFbLeg GetDTO()
		{
			switch (Direction)
			{

					case Direction.In:
					if (this._template != null)
						return this.GetInputDTO();
					else
						return this.GetInputTemplateDTO();

					case Direction.Out:
					if (this._template != null)
						return this.GetOutputDTO();
					else
						return this.GetOutputTemplateDTO();

					case Direction.None:
					if (this._template != null)
						return this.GetVariableDTO();
					else
						return this.GetVariableTemplateDTO();

				default:
					throw new NotImplementedException("Direction = " + Direction.ToString());

			}

		}

		public Input GetInputDTO()
		{
			// The line to the linked output supplies the path points stored in the Link.
			var upline = this.GetLineTo(this.LinkOutput);

			// An instance DTO wraps the template leg's template DTO, or this point's own when
			// there is no template, together with the owning block's Id.
			return
				 new Input(
				 	(_template == null ? this : _template).
				 	GetInputTemplateDTO(),
				 	_owner.Id)
				 {
					 ArraySize = ArraySize,
					 DataType = DataType,
					 DefaultValue = (string) DefaultValue,
					 Description = Description,
					 Id = Id,
					 Name = Name,
					 Output =
					 	LinkOutput == null
					 		? null
					 		: LinkOutput.FB.Name + "¦" + LinkOutput.Name,
					 LinkOutput =
					 	LinkOutput == null
					 		? null
					 		: new Link(LinkOutput.FB.Name, null,
					 		           LinkOutput.Name,
					 		           (upline == null || upline.
					 		           	PathPoints == null)
					 		           	? null
					 		           	: upline.PathPoints.Select(p => p.Coordinates)
					 		           	.ToArray())
				 };

		}

		public Output GetOutputDTO()
		{
			return new Output((_template == null ? this : _template).GetOutputTemplateDTO(), _owner.Id)
				       {
					       ArraySize = ArraySize,
					       DataType = DataType,
					       Description = Description,
					       Id = Id,
					       Name = Name,
					       Address = PreferredAddress,
					       IsStoredRegister = IsStored,
					       HumanName = HumanName,
						   NetVarOrder = NetVarOrder,
						   Flags = GetFlags()
				       };
		}

		public Variable GetVariableDTO()
		{
			return new Variable((_template == null ? this : _template).GetVariableTemplateDTO(), _owner.Id)
				       {
					       Id = Id,
					       IsStoredRegister = IsStored,
					       PreferedAddress = PreferredAddress
				       };
		}

		public TemplateInput GetInputTemplateDTO()
		{
			return new TemplateInput
				       {
					       ArraySize = ArraySize,
					       DataType = DataType,
					       DefaultValue = (string) DefaultValue,
					       Description = Description,
					       Id = Id,
					       Name = Name,
					       AllowedTypes =
						       AcceptableDataTypes != null
							       ? AcceptableDataTypes.ToList()
							       : null,
					       MaxArrayLength = MaxArraySize,
					       Order = (byte) Order
				       };
		}

		public TemplateOutput GetOutputTemplateDTO()
		{
			return new TemplateOutput
				       {
					       ArraySize = ArraySize,
					       DataType = DataType,
					       Description = Description,
					       Id = Id,
					       Name = Name,
					       AllowedTypes = AcceptableDataTypes != null? AcceptableDataTypes.ToList(): null,
					       MaxArrayLength = MaxArraySize,
					       Order = (byte) Order,
					       PreferedAddress = PreferredAddress
				       };
		}

		public TemplateVariable GetVariableTemplateDTO()
		{
			return new TemplateVariable
				       {
					       Id = Id,
					       PreferedAddress = PreferredAddress,
					       DataType = DataType,
					       ArraySize = ArraySize,
					       Name = Name,
					       Description = Description,
					       Order = (byte) Order
				       };
		}
		
		/// <summary>
		/// Rebuilds a copy from this point's own DTO through the matching constructor, then gives
		/// the copy a new Guid.
		/// </summary>
		public ConnectionPointVM Duplicate()
		{
			if (_template != null)
			{
				return new ConnectionPointVM((SchemeItemVM)FB, GetDTO(), _template) { Id = Guid.NewGuid() };
			}
			return new ConnectionPointVM(FB, GetDTO()) { Id = Guid.NewGuid() };
		}

		protected override bool IsValuableData(string propName)
		{
			// Every property counts as valuable data for the base class except Coordinates and
			// Visual.
			return propName != "Coordinates" && propName != "Visual";
		}


		public string SelfNameString
		{
			get
			{
				return this.FB.Name + "." + this.Name;
			}
		}

		public string LinkedOutputString
		{
			get
			{
				if (this._linkOutput == null)
					return null;
				return this._linkOutput.SelfNameString;
			}
		}

		public Visibility LinkVisibility
		{
			get
			{
				return this._linkOutput == null ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		public IEnumerable<ConnectionPointVM> LinkedInputs
		{
			get
			{
				// Only outputs have linked inputs. The answer comes from the lines of the
				// SchemeEditor found above the owner's visual, so it is null when that editor
				// cannot be found.
				if (this.Direction != Direction.Out)
					return null;
				var editor = this.FB.Visual.ParentOfType<SchemeEditor>();
				if (editor != null)
					return
						editor.Model.ConnectionLines.Values.Where(l => l.SourcePoint == this).Select(l => l.
							DestinationPoint).OfType<ConnectionPointVM>();
				return null;
			}
		}

		#region Flags

		ChangesObservableCollection<FlagItemVM> _flagsModel;

		public IEnumerable<FlagItemVM> FlagsModel { get { return this._flagsModel; }
			// Wraps the given items in a new change-tracking collection. The item-change handler
			// is attached only in the constructor, after this assignment.
			set { this._flagsModel = new ChangesObservableCollection<FlagItemVM>(value); this.FireFlags(); }
		}

		void _flagsModel_CollectionItemPropertyChanged(object Sender, Renlenor.Interfaces.CollectionItemPropertyChangedEventArgs<FlagItemVM> args)
		{
			this.FireFlags();
		}

		string GetFlagName(int i)
		{
			switch (i)
			{
				case 1: return "Сохранять во flash";
				default: return "Флаг №" + i;
			}
		}

		void FireFlags() { this.Fire("FlagsModel"); this.Fire("FlagsString"); }

		public string FlagsString
		{
			get
			{
				if (this.Direction == Direction.Out)
					return string.Join(" ", this.FlagsModel.OrderBy(fm => fm.BitNumber).Select(fm => fm.IsSet ? "1" : "0"));
				return string.Empty;
			}
		}

		public byte GetFlags()
		{
			byte res = 0;
			if (this._flagsModel != null)
				for (int i = 0; i < this._flagsModel.Count; i++) res += (byte)((this._flagsModel[i].IsSet ? 1 : 0) << i);
			return res;
		}

		#endregion


	}


}
