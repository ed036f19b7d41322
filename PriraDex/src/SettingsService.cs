/*
 * Exposes the user-scoped application settings through ISettingsService, reading straight from the
 * shared Properties.Settings.Default instance. Every setter stores the value and saves at once, so
 * a change persists without any separate save call. CultureName is checked before it is stored.
 */
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Ioc;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;

namespace PriraDex
{
    public class SettingsService : ISettingsService
    {
        private readonly Properties.Settings _settings;

        public SettingsService()
        {
            // Shares the synchronized default instance, so all SettingsService objects read and
            // write the same values.
            _settings = Properties.Settings.Default;
        }

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate
        {
            get
            {
                // Returns the saved user value, or the designer default of 9600 if none has been
                // saved.
                return _settings.BaudRate;
            }
            set
            {
                _settings.BaudRate = value;
                _settings.Save();
            }
        }
        /// <summary>
        /// 串口号
        /// </summary>
        public byte COM
        {
            get
            {
                return _settings.COM;
            }
            set
            {
                _settings.COM = value;
                _settings.Save();
            }
        }
        /// <summary>
        /// 起始从站地址
        /// </summary>
        public byte StartSlaveAddress
        {
            get
            {
                return _settings.StartSlaveAddress;
            }
            set
            {
                _settings.StartSlaveAddress = value;
                _settings.Save();
            }
        }
        /// <summary>
        /// 终点从站地址
        /// </summary>
        public byte EndSlaveAddress
        {
            get
            {
                return _settings.EndSlaveAddress;
            }
            set
            {
                _settings.EndSlaveAddress = value;
                _settings.Save();
            }
        }

        /// <summary>
        /// 协议
        /// </summary>
        public string Protocol
        {
            get
            {
                return _settings.Protocol;
            }

            set
            {
                _settings.Protocol = value;
                _settings.Save();
            }
        }


        /// <summary>
        /// 语言
        /// </summary>
        public string CultureName
        {
            get
            {
                return _settings.CultureName;
            }

            set
            {
                // Runs before assignment, so an unrecognized culture name throws and neither the
                // stored value nor the saved file changes.
                ValidateCultureName(value);
                _settings.CultureName = value;
                _settings.Save();
            }
        }

        private void ValidateCultureName(string cultureName)
        {
            // Constructing CultureInfo throws CultureNotFoundException for names .NET does not
            // recognize; the object itself is discarded.
            var cultureInfo = new System.Globalization.CultureInfo(cultureName);
        }
    }
}
