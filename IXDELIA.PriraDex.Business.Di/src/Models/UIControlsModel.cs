using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.Di.Views;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.Di.Models
{
    /// <summary>
    /// The allocation grid of the panel: rows are the functions, column 0 their names, column 1
    /// their polarity and the other columns the pins. AllocationRecord holds each allocated
    /// (row, column) cell with its polarity (ReverseState as uint).
    /// </summary>
    public class UIControlsModel : INotifyPropertyChanged
    {
        private bool _confimEnabled = true;
        private object _mainPanelViewInstance;

        public event PropertyChangedEventHandler PropertyChanged;

        public Motor Motor { get; set; }

        /// <summary>
        /// Words read from Di_Config1/2: four 4-bit fields each, the row (input function) of each pin, lowest nibble first.
        /// </summary>
        public int[] PnData { get; set; }

        /// <summary>
        /// Words read from Di_Config3/4: one polarity bit per pin.
        /// </summary>
        public int[] ReverseState { get; set; }

        public Dictionary<Tuple<int, int>, uint> AllocationRecord { get; } = new Dictionary<Tuple<int, int>, uint>();

        public ObservableCollection<string> RowNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> ColumnNames { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> CorrespondenceBetweenPnAndPort1 { get; } = new ObservableCollection<string>();

        public ObservableCollection<string> CorrespondenceBetweenPnAndPort2 { get; } = new ObservableCollection<string>();

        public IOParameterProvider IoDataProvider { get; } = new IOParameterProvider();

        public PinParameterProvider PinDataProvider { get; } = new PinParameterProvider();

        /// <summary>
        /// The panel whose grid (InputDataGrid) shows the allocation; the panel sets itself here.
        /// Held as object so the model, which DiModule also uses with no panel, loads without the
        /// view's (WPF) types.
        /// </summary>
        public MainPanel MainPanelViewInstance
        {
            get => (MainPanel)_mainPanelViewInstance;
            set => _mainPanelViewInstance = value;
        }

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
