/*
 * Wraps an action so that it runs only while a servo is connected. Execute fits the shape of a
 * Prism interaction-request callback, and it ignores the notification it is given.
 */
using System;
using Prism.Interactivity.InteractionRequest;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Infrastructure.Models
{
    /// <summary>
    /// 交互封装
    /// </summary>
    public class InteractionCallbackWrapper
    {
        private readonly Action _callback;
        private readonly IServo _servo;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="servo"></param>
        public InteractionCallbackWrapper(Action callback, IServo servo)
        {
            _callback = callback;
            _servo = servo;
        }

        /// <summary>
        /// 只有伺服有连接才执行
        /// </summary>
        /// <param name="notification"></param>
        public void Execute(INotification notification)
        {
            // A null servo or a status of None both stop the callback, and a null callback is
            // skipped without error.
            if (_servo != null && _servo.Status != ServoStatus.None)
            {
                _callback?.Invoke();
            }
        }
    }
}
