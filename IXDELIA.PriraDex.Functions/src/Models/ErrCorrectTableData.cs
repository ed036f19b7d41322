/*
 * Holds one row of index, position and correction values, and raises PropertyChanged with the
 * property's name after every assignment so bound views refresh, even when the value is unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Functions.Models
{
    public class ErrCorrectTableData:INotifyPropertyChanged
    {
        private int _index;
        public int Index
        {
            get => _index;
            set
            {
                _index = value;
                OnProperty();
            }
        }
        private double _position;
        public double Position
        {
            get=>_position;
            set
            {
                _position = value;
                OnProperty();
            }
        }
        private double _corrections;
        public double Corrections
        {
            get=>_corrections;
            set
            {
                _corrections = value;
                OnProperty();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The caller's member name fills propName, so each setter reports its own property; with
        /// no subscribers nothing is raised.
        /// </summary>
        protected void OnProperty([CallerMemberName] string propName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
