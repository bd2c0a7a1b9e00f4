/*
 * Holds the event ring's 16-bit marker. The low 15 bits are the next write address, and bit 15
 * says the ring has wrapped. It is built from and turned back into two bytes, low byte first,
 * which AdapterBase reads and writes at EEPROM bytes 6-7.
 */
using System;
using System.Linq;
using System.Text;

namespace WalkMateNumber
{
    internal class EventMarker
    {
        #region Поля

        private UInt16 _data;

        #endregion


        #region Свойства

        /// <summary>
        /// Setting keeps the overflow bit. Values above 0x7FFF throw.
        /// </summary>
        internal UInt16 Address
        {
            get { return (UInt16)(_data & 0x7FFF); }
            set
            {
                if (value > 0x7FFF) throw new InvalidOperationException("Значение адреса слишком велико.");
                _data = (UInt16)((_data & 0x8000) | value);
            }
        }

        internal bool Overflow
        {
            get { return (_data & 0x8000) == 0x8000; }
            set
            {
                if (value) _data |= 0x8000;
                else _data &= 0x7FFF;
            }
        }

        internal byte[] RawData
        {
            get
            {
                // Low byte first: as produced on little-endian hosts, reversed otherwise.
                return LBUSOperations._littleendian ? BitConverter.GetBytes(_data) : BitConverter.GetBytes(_data).Reverse().ToArray();
            }
        }

        #endregion


        #region Конструктор

        /// <summary>
        /// Without data the marker has address 0 and no overflow, which is the marker InitDevice
        /// writes. Example: bytes 0x60, 0x80 give address 96 with Overflow set.
        /// </summary>
        internal EventMarker(byte[] data = null)
        {
            if (data == null) data = new byte[] { 0x00, 0x00 };
            _data = BitConverter.ToUInt16(LBUSOperations._littleendian ? data : data.Reverse().ToArray(), 0);
        }

        #endregion
    }
}
