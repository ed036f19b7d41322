/*
 * Holds the bindable settings of one join point: an index, Parameter objects for position command,
 * acceleration time, speed, deceleration time and delay, a control mode byte and three flags. Each
 * backed property goes through Prism's SetProperty, which writes the field and raises
 * PropertyChanged only when the new value differs from the stored one. PropertyParameter is the
 * exception: it is a plain auto-property and raises no notification.
 */
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.DataModels;
using Prism.Ioc;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    /// <summary>
    /// For the Parameter properties, PropertyChanged fires when a different Parameter object is
    /// assigned. Changes made inside the Parameter already held are not reported by this class.
    /// </summary>
    public class JoinPointModel : BindableBase
    {
        #region JP, Position, Speed, Delay etc.
        private int _joinPointIndex;
        public int JoinPointIndex
        {
            get { return _joinPointIndex; }
            set { SetProperty(ref _joinPointIndex, value); }
        }

        /// <summary>
        /// Assigning this raises no PropertyChanged, so a binding to it does not update from this
        /// class when the value is replaced.
        /// </summary>
        public Parameter PropertyParameter { get; set; }

        private Parameter _positionCommand;
        public Parameter PositionCommand
        {
            get { return _positionCommand; }
            set { SetProperty(ref _positionCommand, value); }
        }

        private Parameter _accTime;
        public Parameter AccTime
        {
            get { return _accTime; }
            set { SetProperty(ref _accTime, value); }
        }

        private Parameter _speed;
        public Parameter Speed
        {
            get { return _speed; }
            set { SetProperty(ref _speed, value); }
        }

        private Parameter _decTime;
        public Parameter DecTime
        {
            get { return _decTime; }
            set { SetProperty(ref _decTime, value); }
        }

        private Parameter _delay;
        public Parameter Delay
        {
            get { return _delay; }
            set { SetProperty(ref _delay, value); }
        }

        /// <summary>
        /// A byte, so only 0 to 255 can be stored here.
        /// </summary>
        private byte _controlMode;
        public byte ControlMode
        {
            get { return _controlMode; }
            set { SetProperty(ref _controlMode, value); }
        }

        private bool _ins;
        public bool INS
        {
            get { return _ins; }
            set { SetProperty(ref _ins, value); }
        }

        private bool _flow;
        public bool Flow
        {
            get { return _flow; }
            set { SetProperty(ref _flow, value); }
        }

        private bool _auto;
        public bool Auto
        {
            get { return _auto; }
            set { SetProperty(ref _auto, value); }
        }
        #endregion
    }
}
