/*
 * Keeps a list, sorted by address, of every output and variable point in a scheme that has a fixed
 * preferred address. For each entry it records the free gap or the overlap after it, and it also
 * tracks the total bytes these points occupy. The constructor and the collection handler attach
 * one shared handler to the scheme, to each function block and to each block's outputs and
 * variables. When any property that can move an address, a size or a name changes, the whole list
 * is rebuilt from scratch. Each entry is an AssignedOutVM that passes the connection point's
 * properties through for display.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Objects;
using System.Linq;
using System.Windows;
using Configurator.ImportExport;
using Configurator.Interfaces;
using Renlenor.Controls.SchemeEditor;

namespace Configurator.SchemeEditor
{
    public class AdressAssignedVM : PropertyChangedEventFirer
    {
        /// <summary>
        /// The scheme whose FBs are scanned; its SizeMemory bounds the free range after the last
        /// entry.
        /// </summary>
        private ISchemeVM _model;
        private ObservableCollection<AssignedOutVM> assignedOut = new ObservableCollection<AssignedOutVM>();
        private ushort occupiedMemory;
        /// <summary>
        /// Format of a free range: start address, end address, then byte count.
        /// </summary>
        private string _freeTemplate = "Свободно с {0} до {1} ({2} байт)";
        public AdressAssignedVM(ISchemeVM model)
        {
            _model = model;
            // Subscribing before the first refresh means later additions, removals and property
            // edits all trigger a rebuild.
            _model.FBs.CollectionChanged+=new NotifyCollectionChangedEventHandler(FBs_CollectionChanged);
            _model.PropertyChanged += new PropertyChangedEventHandler(point_PropertyChanged);
            foreach (var fb in model.FBs)
            {
                fb.PropertyChanged += new PropertyChangedEventHandler(point_PropertyChanged);
                foreach (var point in fb.Outputs.Concat(fb.Variables))
                {
                    point.PropertyChanged += new PropertyChangedEventHandler(point_PropertyChanged);
                }
            }
            RefreshAssignedAdress();
        }
      
        /// <summary>
        /// Коллекция выходов, для которых задан фиксированный адрес
        /// </summary>
        public ObservableCollection<AssignedOutVM> AssignedOut
        {
            get { return assignedOut; }
            set
            {
                // Replaces the reference and always fires, even when the same collection is
                // assigned again; RefreshAssignedAdress relies on that.
                assignedOut = value;
                Fire("AssignedOut");
            }
        }

        public ushort OccupiedMemory
        {
            get { return occupiedMemory; }
            set
            {
                // Fires only on a real change, so a rebuild that leaves the total unchanged raises
                // no notification.
                if (occupiedMemory!=value){
                occupiedMemory = value;
                Fire("OccupiedMemory");}
            }
        }

        /// <summary>
        /// Обработка изменённой коллекции
        /// </summary>
        private void FBs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Points of newly added blocks get the handler as well. Removal detaches it with a new
            // delegate instance, which matches because delegates over the same method and target
            // compare equal.
            if (e.NewItems != null)
                foreach (var fb in e.NewItems.OfType<SchemeItemVM>())
                {
                    fb.PropertyChanged +=new PropertyChangedEventHandler(point_PropertyChanged);
                    foreach (var point in fb.Outputs.Concat(fb.Variables))
                    { point.PropertyChanged += new PropertyChangedEventHandler(point_PropertyChanged); }
                }
            if (e.OldItems != null)
                foreach (var fb in e.OldItems.OfType<SchemeItemVM>())
                {
                    fb.PropertyChanged -= new PropertyChangedEventHandler(point_PropertyChanged);
                    foreach (var point in fb.Outputs.Concat(fb.Variables))
                    { point.PropertyChanged -= new PropertyChangedEventHandler(point_PropertyChanged); }
                }
            // Rebuilds even when the change carried no SchemeItemVM, for example on a reset.
            RefreshAssignedAdress();
        }

        /// <summary>
        /// Обработка изменённого свойства для FB или CPVM
        /// </summary>
        void point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Receives changes from the scheme, its blocks and their points alike. TotalMemory is
            // re-announced because the scheme's SizeMemory change also arrives here.
            switch (e.PropertyName)
            {
                case "PreferredAddress":
                case "ArraySize":
                case "DataTypeString":
                case "OutputsCount":
                case "Name":
                case "SizeMemory":
                    RefreshAssignedAdress();
                    Fire("TotalMemory");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Обновление коллекции выходов, для которых задан фиксированный адрес
        /// </summary>
        private void RefreshAssignedAdress()
        {
            // The same collection instance is cleared and refilled, so bound views see removals
            // and additions rather than a new object.
            assignedOut.Clear();
            ushort occupied = 0;
            //берем список выходов, про которых мы знаем, где они находятся
            var list = _model.FBs.SelectMany(f => f.Outputs.Concat(f.Variables)).Where(l => l.PreferredAddressValue.HasValue).OrderBy(v => v.PreferredAddressValue).ToList();

            foreach (var item in list)
            {                
                assignedOut.Add(new AssignedOutVM(item));
                // Adds every listed point's DataSize, overlapping ones included.
                occupied += item.DataSize;
            }

            // Reassigning the same instance only raises the AssignedOut notification.
            AssignedOut = assignedOut;

            string freeMemory = "";

            for (int i = 0; i < AssignedOut.Count; i++)
            {
                var out1 = AssignedOut[i];
                // Cleared so that an entry handled in this pass never keeps text from an earlier
                // pass.
                out1.FreeAdress = string.Empty;
                
                string Str = string.Empty;
                if (i + 1 != AssignedOut.Count)
                {
                    // Gap between the end of this point and the start of the next. A point at 10
                    // with DataSize 4 and the next at 20 gives 20 - 14 = 6, a free range from 14
                    // to 20 of 6 bytes; with the next at 12 the gap is -2, an overlap.
                    var difAdress = AssignedOut[i + 1].PreferredAddressValue - (out1.DataSize + out1.PreferredAddressValue);

                    switch(difAdress){
                        case 0:
                            break;
                        default:
                            if (difAdress > 0)
                                Str = string.Format(_freeTemplate, out1.DataSize + out1.PreferredAddressValue, AssignedOut[i + 1].PreferredAddress, difAdress);
                            else
                            {
                                // On overlap both entries get the message, and the extra increment
                                // skips the next entry, so its own gap to the one after is not
                                // computed in this pass.
                                Str = "Пересечение адресов!";
                                AssignedOut[i + 1].FreeAdress = Str;
                                ++i;
                            }
                            break;
                    }
                    
                }
                else
                {
                    string sizeLast = "";
                    // The last entry's free range runs to the scheme's memory size. With
                    // SizeMemory 100 and the last point at 90 with DataSize 4, it reads from 94 to
                    // 100, 6 bytes. A null or 0 size shows placeholder text instead.
                    if (_model.SizeMemory != null && _model.SizeMemory != 0)
                    {
                        freeMemory = _model.SizeMemory.ToString();
                        sizeLast = (_model.SizeMemory - (out1.DataSize + out1.PreferredAddressValue)).ToString();
                    }
                    else
                    {
                        freeMemory = "<не задано>";
                        sizeLast = "<неизвестно>";
                    }
                    Str = string.Format(_freeTemplate, out1.DataSize + out1.PreferredAddressValue, freeMemory,sizeLast);
                }
                out1.FreeAdress = Str;
            }
            OccupiedMemory = occupied;
        }

        public string TotalMemory
        {
            get {
                    // Placeholder only when the size is null; 0 is shown as 0 here, unlike in the
                    // last free range.
                    return _model.SizeMemory == null ? "<не задано>" : _model.SizeMemory.Value.ToString();
            }
        }
    }

    /// <summary>
    /// Row view over one connection point. Only FreeAdress is stored here, and AdressAssignedVM
    /// sets it. HumanName writes through to the point.
    /// </summary>
    public class AssignedOutVM
    {
        private ConnectionPointVM _cpv;
        public AssignedOutVM(ConnectionPointVM cpv)
        {
            _cpv = cpv;
        }

        public ConnectionPointVM Leg
        {
            get { return _cpv; }
        }

        public string Colors
        {
            // Red for entries carrying the overlap message, grey otherwise.
            get { return FreeAdress == "Пересечение адресов!" ? "#FF0000" : "#708090"; }
        }

        public Visibility RowDetailsVisibility
        {
            // Details are hidden only for an empty string; a FreeAdress that was never set is null
            // and still counts as visible.
            get { return (FreeAdress == "") ? Visibility.Collapsed : Visibility.Visible; }
        }

        public string Name{
            get{return _cpv.Name;}
        }
        
        public string DataTypeString
        {
            get {return _cpv.DataTypeString; }
        }
        
        public string PreferredAddress
        {
            get { return _cpv.PreferredAddress; }
        }

        public uint PreferredAddressUint
        {
            get
            {
                uint answer;
                // An address that fails to parse, including null or empty, becomes
                // UInt16.MaxValue.
                if (!uint.TryParse(_cpv.PreferredAddress, out answer))
                    answer = UInt16.MaxValue;
                return answer;
            }
        }

        public uint PreferredAddressModbusUint
        {
            get
            {
                uint answer;
                if (!uint.TryParse(_cpv.PreferredAddressModbus, out answer))
                    answer = UInt16.MaxValue;
                return answer;
            }
        }

        public String FBName
        {
            get {return _cpv.FB.Name; }
        }

        public bool IsArray
        {
            get { return _cpv.IsArray;  }
        }

        public ushort DataSize
        {
            get { return _cpv.DataSize; }
        }

        public ushort DataSizeModbus
        {
            // Byte size halved for 16-bit registers, with a minimum of 1: DataSize 1 gives 1, 4
            // gives 2, and 5 gives 2.
            get { return (ushort)Math.Max(1, _cpv.DataSize / 2); }
        }

        public System.Windows.Media.Brush ModbusAddressCorectnessBrush
        {
            get { return _cpv.ModbusAddressCorectnessBrush; }
        }

        public ushort? PreferredAddressValue
        {
            get { return _cpv.PreferredAddressValue; }
        }

        public String FreeAdress
        {
            get;set;
        }
        public String HumanName
        {
            get
            {
                return _cpv.HumanName;
            }
            set{_cpv.HumanName = value;}
        }
    }
}
