/*
 * Wraps the clock register bytes read from I2C address 0x8000 and exposes them as flags, a mode
 * and a DateTime. Byte 0 is the control byte. Bytes 1-6 hold hundredths, seconds, minutes, hours,
 * day with a year offset, and month with the weekday, all in BCD. Properties read and change the
 * wrapped array in place under _statelock, and RawData returns that same array, which AdapterBase
 * writes back to the device.
 */
using System;

namespace WalkMateNumber
{
    internal class DeviceClockState
    {
        #region Типы

        /// <summary>
        /// Values 0-3 of the two-bit field in bits 4-5 of the control byte.
        /// </summary>
        internal enum FunctionMode
        {
            RealtimeClock, FiftyHertzClock, EventCounter, TestMode
        }

        #endregion


        #region Поля

        private byte[] _state;

        private object _statelock = new object();

        #endregion


        #region Свойства

        /// <summary>
        /// Bit 2 of the control byte selects how bits 0 and 1 read. When it is set they are the
        /// timer and alarm flags; when it is clear they are the seconds and minutes flags. The pair
        /// that is not selected returns null.
        /// </summary>
        internal bool? TimerFlag
        {
            get
            {
                lock (_statelock)
                {
                    if (BitwiseByteOperations.GetBit(_state[0], 2))
                        return BitwiseByteOperations.GetBit(_state[0], 0);
                    else return null;
                }
            }
        }

        internal bool? SecondsFlag
        {
            get
            {
                lock (_statelock)
                {
                    if (!BitwiseByteOperations.GetBit(_state[0], 2))
                        return BitwiseByteOperations.GetBit(_state[0], 0);
                    else return null;
                }
            }
        }

        internal bool? AlarmFlag
        {
            get
            {
                lock (_statelock)
                {
                    if (BitwiseByteOperations.GetBit(_state[0], 2))
                        return BitwiseByteOperations.GetBit(_state[0], 1);
                    else return null;
                }
            }
        }

        internal bool? MinutesFlag
        {
            get
            {
                lock (_statelock)
                {
                    if (!BitwiseByteOperations.GetBit(_state[0], 2))
                        return BitwiseByteOperations.GetBit(_state[0], 1);
                    else return null;
                }
            }
        }

        /// <summary>
        /// The same bit 2 that selects between the flag pairs above.
        /// </summary>
        internal bool AlarmEnable
        {
            get
            {
                lock (_statelock)
                    return BitwiseByteOperations.GetBit(_state[0], 2);
            }
            set
            {
                lock (_statelock)
                    BitwiseByteOperations.SetBit(ref _state[0], 2, value);
            }
        }
        /// <summary>
        /// Bit 3. When it is set, ClockValue and DeviceEventEntry ignore the stored year offset and
        /// use the current year.
        /// </summary>
        internal bool MaskFlag
        {
            get
            {
                lock (_statelock)
                    return BitwiseByteOperations.GetBit(_state[0], 3);
            }
            set
            {
                lock (_statelock)
                    BitwiseByteOperations.SetBit(ref _state[0], 3, value);
            }
        }
        /// <summary>
        /// Bits 4-5 of the control byte, so 0x20 there reads as EventCounter.
        /// </summary>
        internal FunctionMode Mode
        {
            get
            {
                lock (_statelock)
                    return (FunctionMode)BitwiseByteOperations.GetMaskedValue(_state[0], 0x30);
            }
            set
            {
                lock (_statelock)
                    BitwiseByteOperations.SetMaskedValue(ref _state[0], 0x30, (byte)value);
            }
        }
        internal bool HoldLastCountFlag
        {
            get
            {
                lock (_statelock)
                    return BitwiseByteOperations.GetBit(_state[0], 6);
            }
            set
            {
                lock (_statelock)
                    BitwiseByteOperations.SetBit(ref _state[0], 6, value);
            }
        }
        internal bool StopCountingFlag
        {
            get
            {
                lock (_statelock)
                    return BitwiseByteOperations.GetBit(_state[0], 7);
            }
            set
            {
                lock (_statelock)
                    BitwiseByteOperations.SetBit(ref _state[0], 7, value);
            }
        }

        internal DateTime ClockValue
        {
            get
            {
                lock (_statelock)
                {
                    // Byte 1 counts hundredths of a second, so 0x37 gives 370 ms.
                    int msecond = BitwiseByteOperations.BCDToInt(_state[1]) * 10;
                    int second = BitwiseByteOperations.BCDToInt(_state[2]);
                    int minute = BitwiseByteOperations.BCDToInt(_state[3]);
                    // Example: 0xC3 gives 15 h and 0x92 gives 0 h. In 24-hour mode 0x23 gives 23
                    // h.
                    int hour = BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_state[4], 0x3F));
                    // In 12-hour mode (bit 7) 12 o'clock counts as 0, and bit 6 set means PM.
                    if (BitwiseByteOperations.GetBit(_state[4], 7)) hour %= 12;
                    if (BitwiseByteOperations.GetMaskedValue(_state[4], 0xC0) == 0x03)
                    {
                        hour += 12;
                    }
                    // The low six bits are the BCD day; the top two bits hold the year offset used
                    // below.
                    int day = BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_state[5], 0x3F));
                    
                    // Only the offset from a leap year is stored, so the full year is rebuilt from
                    // the current UTC year.
                    int year = DateTime.UtcNow.Year;
                    if (!BitwiseByteOperations.GetBit(_state[0], 3))
                    {
                        // The latest year not after the current one whose last leap year lies
                        // the stored offset before it.
                        int leapyear = year - BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_state[5], 0xC0));
                        while (!DateTime.IsLeapYear(leapyear)) leapyear -= 1;
                        // Example with current year 2025: offset 3 walks down from 2022 to 2020
                        // and gives 2023, offset 1 gives 2024 + 1 = 2025, and offset 0 gives 2024.
                        year = leapyear + BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_state[5], 0xC0));
                    }
                    // The low five bits are the BCD month; the top three bits hold the weekday the
                    // setter writes.
                    int month = BitwiseByteOperations.BCDToInt(BitwiseByteOperations.GetMaskedValue(_state[6], 0x1F));
                    

                    // Register values outside DateTime's ranges, such as a month of 0, make this
                    // constructor throw.
                    return new DateTime(year, month, day, hour, minute, second, msecond, DateTimeKind.Utc);
                }
            }
            set
            {
                lock (_statelock)
                {
                    // Offset from the latest leap year not after value.Year, so 2023 gives 3 and
                    // 2024 gives 0.
                    int year = value.Year;
                    while (!DateTime.IsLeapYear(year)) year--;
                    year = value.Year - year;

                    _state[1] = BitwiseByteOperations.IntToBCD(value.Millisecond / 10);
                    _state[2] = BitwiseByteOperations.IntToBCD(value.Second);
                    _state[3] = BitwiseByteOperations.IntToBCD(value.Minute);
                    int hour = value.Hour;
                    // Keeps the 12/24-hour mode already in the register. In 12-hour mode 15 h is
                    // stored as 3 with top bits 11, and 0 h as 12 with top bits 10. In 24-hour
                    // mode the top bits stay as they were.
                    int hourflag = BitwiseByteOperations.GetBit(_state[4], 7) ? 1 : 0;
                    int pmflag = hour > 11 ? 1 : 0;
                    if (hourflag > 0 && pmflag > 0) hour -= 12;
                    if (hourflag > 0 && hour == 0) hour = 12;
                    BitwiseByteOperations.SetMaskedValue(ref _state[4], 0x3F, BitwiseByteOperations.IntToBCD(hour));
                    if (hourflag > 0)
                        BitwiseByteOperations.SetMaskedValue(ref _state[4], 0xC0, (byte)((hourflag << 1) | pmflag));
                    BitwiseByteOperations.SetMaskedValue(ref _state[5], 0x3F, BitwiseByteOperations.IntToBCD(value.Day));
                    BitwiseByteOperations.SetMaskedValue(ref _state[5], 0xC0, BitwiseByteOperations.IntToBCD(year));
                    BitwiseByteOperations.SetMaskedValue(ref _state[6], 0x1F, BitwiseByteOperations.IntToBCD(value.Month));
                    // The weekday is stored as DayOfWeek, with Sunday as 0.
                    BitwiseByteOperations.SetMaskedValue(ref _state[6], 0xE0, BitwiseByteOperations.IntToBCD((int)value.DayOfWeek));
                }
            }
        }

        /// <summary>
        /// The live array, not a copy, so later property writes change it too.
        /// </summary>
        internal byte[] RawData
        {
            get
            {
                lock (_statelock)
                    return _state;
            }
        }

        #endregion


        #region Конструктор

        /// <summary>
        /// Wraps the given array without copying; the properties use bytes 0-6.
        /// </summary>
        internal DeviceClockState(byte[] state) { lock (_statelock) _state = state; }

        #endregion
    }
}
