using System;
using System.Linq;

namespace WalkMateNumber
{
    /// <summary>
    /// One 8-byte stored event. Bytes 0-3 are the key or marker, and bytes 4-7 are the BCD time.
    /// </summary>
    internal class DeviceEventEntry
    {
        #region Поля

        private byte[] _data;
        private bool _maskflag;

        #endregion


        #region Свойства

        internal DateTime DateTime
        {
            get
            {
                int minute = BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_data[4], 0x7F));
                int hour = BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_data[5], 0x3F));
                // Top bits 11 mean 12-hour mode, PM, so 12 is added. In 12-hour mode 12 o'clock
                // counts as 0.
                if (BitwiseByteOperations.GetBit(_data[5], 7)) hour %= 12;
                if (BitwiseByteOperations.GetMaskedValue(_data[5], 0xC0) == 0x03)
                {
                    hour += 12;
                }
                int day = BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_data[6], 0x3F));

                // The device stores only the year offset from a leap year. The full year is
                // rebuilt relative to the current year. As in DeviceClockState.ClockValue, a set
                // mask flag means the year bits are ignored and the current year is used.
                int year = DateTime.UtcNow.Year;
                if (!_maskflag)
                {
                    int leapyear = year - BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_data[6], 0xC0));
                    while (!DateTime.IsLeapYear(leapyear)) leapyear -= 1;
                    year = leapyear + BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_data[6], 0xC0));
                }
                int month = BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_data[7], 0x1F));

                return new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Bit 7 of the minute byte flags a low battery.
        /// </summary>
        internal bool BatteryLow { get { return BitwiseByteOperations.GetBit(_data[4], 7); } }

        /// <summary>
        /// All four key bytes set to 0xFF marks a case-opened event.
        /// </summary>
        internal bool CaseOpened { get { return BitConverter.ToUInt32(_data, 0) == uint.MaxValue; } }

        internal uint KeyNumber
        {
            get
            {
                // The key bytes are taken as little-endian whatever the host order.
                if (LBUSOperations._littleendian)
                    return BitConverter.ToUInt32(_data, 0);
                else
                    return BitConverter.ToUInt32(_data.Take(4).Reverse().ToArray(), 0);
            }
        }

        #endregion


        #region Конструктор

        internal DeviceEventEntry(byte[] data, bool maskflag)
        {
            _data = data;
            _maskflag = maskflag;
        }

        #endregion
    }
}
