/*
 * Reads and writes servo home registers for one axis. A subclass maps each HomeOperation to an
 * address and value, and this base sends them through the servo's multi-axis provider.
 * InitializeServo swaps the servo used by later calls.
 */
using System;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Functions.Services
{
    public abstract class HomeProviderBase:IHomeProvider
    {
        protected IServo _servo;
        protected IAxis _axis;

        protected abstract Tuple<uint, int> GetAddressValuePair(HomeOperation operation);
        protected abstract bool EnsureConnected();
        public HomeProviderBase(IServo servo, IAxis axis)
        {
            _servo = servo;
            this._axis = axis;
        }
        public void InitializeServo(IServo servo)
        {
            this._servo = servo;
        }
        public async Task WriteAddress(HomeOperation operation)
        {
            // When the subclass reports no connection, the Home_Connect pair is written before the
            // requested operation.
            if (!EnsureConnected())
            {
                await _servo.MultiAxisProvider.WriteAsync(GetAddressValuePair(HomeOperation.Home_Connect).Item1, GetAddressValuePair(HomeOperation.Home_Connect).Item2, _axis);
            }
            await _servo.MultiAxisProvider.WriteAsync(GetAddressValuePair(operation).Item1, GetAddressValuePair(operation).Item2, _axis);
        }

        public async Task<int> ReadAddress(HomeOperation operation)
        {
            return await _servo.MultiAxisProvider.ReadAsync(GetAddressValuePair(operation).Item1, _axis);
        }
    }
}
