using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.Do.Views;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.Do.Models
{
    /// <summary>
    /// The allocation grid of the panel: rows are the functions, column 0 their names, column 1
    /// their polarity and the other columns the pins. AllocationRecord holds each allocated
    /// (row, column) cell with its polarity (ReverseState as uint).
    /// </summary>
    public class UIControlsModel : INotifyPropertyChanged
    {
        private bool _confimEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public Motor Motor { get; set; }

        /// <summary>
        /// Word read from Do_Config1: one 4-bit field per pin, the row (output function) of each pin.
        /// </summary>
        public int PnData { get; set; }

        /// <summary>
        /// Word read from Do_Config2: one polarity bit per pin.
        /// </summary>
        public int ReverseState { get; set; }

        public Dictionary<Tuple<int, int>, uint> AllocationRecord { get; } = new Dictionary<Tuple<int, int>, uint>();

        public ObservableCollection<string> RowNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> ColumnNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> CorrespondenceBetweenPnAndPort { get; } = new ObservableCollection<string>();

        /// <summary>
        /// The pins of the output functions (their SubNo is the nibble in PnData).
        /// </summary>
        public List<PinParameter> AllDoPinParameters { get; set; } = new List<PinParameter>();

        public IOParameterProvider IoDataProvider { get; } = new IOParameterProvider();

        public PinParameterProvider PinDataProvider { get; } = new PinParameterProvider();

        /// <summary>
        /// The panel whose grid (OutputDataGrid) shows the allocation; the panel sets itself here.
        /// </summary>
        public MainPanel MainPanelViewInstance { get; set; }

        /// <summary>
        /// False while a download runs.
        /// </summary>
        public bool ConfimEnabled
        {
            get => _confimEnabled;
            set
            {
                _confimEnabled = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
