using Prism.Mvvm;

namespace IXDELIA.PriraDex.Functions.Models
{
    /// <summary>
    /// One point of an overload curve: a current, as a multiple of the rated current, and how long
    /// the drive may carry it before the overload alarm. Rows of the overload page's table and of
    /// its fitted curve.
    /// </summary>
    public class OverloadParameter : BindableBase
    {
        private int _id;
        private double _current;
        private double _overloadTime;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public double Current
        {
            get => _current;
            set => SetProperty(ref _current, value);
        }

        public double OverloadTime
        {
            get => _overloadTime;
            set => SetProperty(ref _overloadTime, value);
        }
    }
}
