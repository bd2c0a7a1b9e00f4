/*
 * Common layer for talking to a device over the LBUS command set. Each exchange method builds a
 * command with LBUSOperations and sends it through the _sd delegate that a subclass installs, and
 * it holds _exchangelock so that exchanges from different threads never interleave. The device
 * keeps its init time in EEPROM bytes 0-4, its number in byte 5, the event marker in bytes 6-7 and
 * the memory size in byte 8. Its clock registers sit at I2C address 0x8000, and its event records
 * form a ring buffer in I2C memory. ReadEvents and InitDevice combine the single reads and writes
 * into whole operations, and the Active setter hands starting and stopping to the subclass through
 * SetActive.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace WalkMateNumber
{
    /// <summary>
    /// Subclasses must assign _sd before any exchange method runs and override SetActive, because
    /// the base version throws.
    /// </summary>
    internal class AdapterBase : LoggedClass
    {
        #region Константы

        /// <summary>
        /// ReadClockState reads 16 bytes here. The last byte of the reply is the checksum and is
        /// dropped.
        /// </summary>
        protected internal const ushort ClockAddress = 0x8000;
        /// <summary>
        /// With the factor 8 in ReadI2CMemorySize, one unit of the size byte at EEPROM 0x08 is 256
        /// bytes of event memory.
        /// </summary>
        protected internal const int MemoryPageSize = 32;
        /// <summary>
        /// Largest chunk ReadEvents requests per ReadI2C call. It has to fit the one-byte count
        /// field and is a multiple of DeviceEventSize (224 = 28 × 8).
        /// </summary>
        protected internal const int MaxReadBytes = 224;
        /// <summary>
        /// Bytes per event record. ReadEvents requires the marker address and the memory size to be
        /// multiples of it.
        /// </summary>
        protected internal const int DeviceEventSize = 8;

        #endregion


        #region Поля

        /// <summary>
        /// Guarded by _activelock. The COM lifecycle thread reads it under the same lock before it
        /// opens the port or pings.
        /// </summary>
        protected internal bool _active;
        /// <summary>
        /// A new source is made on each activation and cancelled on deactivation.
        /// </summary>
        protected internal CancellationTokenSource _lifecyclecancel;
        /// <summary>
        /// Cleared on every Connect event, so a newly attached device starts with no tag.
        /// </summary>
        protected internal Guid? _devicetag;
        protected internal int? _devicenum;
        protected internal bool _deviceprocessed;
        /// <summary>
        /// Transport used by every LBUSOperations call. It takes the command bytes and returns the
        /// raw reply.
        /// </summary>
        protected internal SendDelegate _sd;
        protected internal Thread _lifecycle;
        /// <summary>
        /// Guarded by _connectedlock. Only changes of this flag raise Connect and Disconnect
        /// events.
        /// </summary>
        protected internal bool _deviceconnected;

        protected internal object _activelock = new object();
        /// <summary>
        /// Held for each bus exchange, so a lifecycle Ping and a caller's command never share the
        /// wire.
        /// </summary>
        protected internal object _exchangelock = new object();
        /// <summary>
        /// Lets the COM lifecycle raise Disconnect only on the first failed port open in a row.
        /// </summary>
        protected internal bool _logopenfail = true;
        protected internal object _connectedlock = new object();

        #endregion


        #region Свойства

        /// <summary>
        /// The setter calls SetActive before it stores the value, and both happen under
        /// _activelock. If SetActive throws, Active keeps its old value. Setting the current value
        /// again does nothing.
        /// </summary>
        public bool Active
        {
            get
            {
                lock (_activelock) return _active;
            }
            set
            {
                lock (_activelock)
                {
                    if (_active != value)
                    {
                        SetActive(value);
                        _active = value;
                    }
                }
            }
        }
        /// <summary>
        /// Starts or stops the adapter's background work. The base has no transport, so it refuses.
        /// </summary>
        protected internal virtual void SetActive(bool a)
        {
            throw new NotSupportedException();
        }

        public Guid? DeviceTag
        {
            get { return _devicetag; }
            set { _devicetag = value; }
        }

        public int? DeviceNumber
        {
            get { return _devicenum; }
            set { _devicenum = value; }
        }

        public bool DeviceProcessed
        {
            get { return _deviceprocessed; }
            set { _deviceprocessed = value; }
        }

        public event AdapterEventHandler OnEvent;
        /// <summary>
        /// A Connect clears the tag and the processed flag before handlers run, so handlers see the
        /// new device as unprocessed. Handler exceptions are logged and swallowed so the raising
        /// thread keeps running.
        /// </summary>
        protected internal void RaiseEvent(IDeviceAdapter a, AdapterEventArgs e)
        {
            try
            {
                if (e.EventType == AdapterEventType.Connect)
                {
                    _devicetag = null;
                    _deviceprocessed = false;
                }

                if (OnEvent != null)
                    OnEvent(a, e);
            }
            catch (Exception ex)
            {
                Log("Ошибка при вызове обработчика события.", ex);
            }
        }

        public bool DeviceConnected
        {
            get
            {
                lock (_connectedlock) return _deviceconnected;
            }
        }

        #endregion


        #region Конструктор

        internal AdapterBase(LogDelegate l) : base(l) { }

        #endregion


        #region Связь с устройством

        public bool Ping()
        {
            // True only when the device answers with the single expected byte. Any other reply
            // counts as no device.
            lock (_exchangelock) return LBUSOperations.Ping.Result(_sd) != null;
        }

        public int ReadDeviceNumber()
        {
            // Element 0 is the data byte at EEPROM 0x05. The checksum byte follows it.
            lock (_exchangelock) return LBUSOperations.ReadEEPROM.Result(_sd, 0x05, 0x01)[0];
        }

        public bool WriteDeviceNumber(byte number)
        {
            // Written with read-back verification, so true means the byte was also read back
            // unchanged.
            lock (_exchangelock) return LBUSOperations.WriteEEPROM.Result(_sd, 0x05, new[] { number }, true) != null;
        }

        public DateTime ReadInitDateTime()
        {
            lock (_exchangelock)
            {
                // Bytes 0-4 are year minus 2000, month, day, hour and minute. Seconds are not
                // stored, so they come back as 0.
                byte[] answerdata = LBUSOperations.ReadEEPROM.Result(_sd, 0x00, 0x05);
                return new DateTime(2000 + answerdata[0], answerdata[1], answerdata[2], answerdata[3], answerdata[4], 0, DateTimeKind.Utc);
            }
        }

        public bool WriteInitDateTime(DateTime dt)
        {
            lock (_exchangelock)
            {
                byte[] data = new byte[5];
                // Mirror of ReadInitDateTime: 2024-03-05 14:07 is stored as 24, 3, 5, 14, 7. Only
                // years 2000 to 2255 round-trip through the byte.
                data[0] = (byte)(dt.Year - 2000); data[1] = (byte)dt.Month; data[2] = (byte)dt.Day; data[3] = (byte)dt.Hour; data[4] = (byte)dt.Minute;
                return LBUSOperations.WriteEEPROM.Result(_sd, 0x00, data, true) != null;
            }
        }

        public DeviceClockState ReadClockState()
        {
            lock (_exchangelock)
            {
                // Take drops the trailing checksum byte, so DeviceClockState gets only the 16
                // register bytes.
                byte[] answer = LBUSOperations.ReadI2C.Result(_sd, ClockAddress, 0x10);
                return new DeviceClockState(answer.Take(answer.Length - 1).ToArray());
            }
        }

        public bool WriteClockState(DeviceClockState state)
        {
            lock (_exchangelock)
            {
                // The generic byte-for-byte read-back is off here because a running clock would
                // not match it. The reread below compares times instead.
                if (LBUSOperations.WriteI2C.Result(_sd, ClockAddress, state.RawData, false) == null) throw new InvalidOperationException();

                DeviceClockState readstate = new DeviceClockState(LBUSOperations.ReadI2C.Result(_sd, ClockAddress, 0x10));
                var diffvalue = state.ClockValue.Subtract(readstate.ClockValue);
                // The result is true if the device clock differs from the requested time by less
                // than a minute either way.
                return Math.Abs(diffvalue.TotalSeconds) < 60;
            }
        }

        public EventMarker ReadEventMarker()
        {
            lock (_exchangelock)
            {
                // The marker lives in EEPROM bytes 6-7. A failed read throws rather than yielding
                // a default marker.
                byte[] data = LBUSOperations.ReadEEPROM.Result(_sd, 0x06, 0x02);
                if (data == null) throw new InvalidOperationException();
                return new EventMarker(data);
            }
        }

        public bool WriteEventMarker(EventMarker marker)
        {
            lock (_exchangelock)
            {
                // Verified write, so true means the device now holds the new marker.
                return LBUSOperations.WriteEEPROM.Result(_sd, 0x06, marker.RawData, true) != null;
            }
        }

        public ushort ReadI2CMemorySize()
        {
            lock (_exchangelock)
            {
                // Example: a stored 4 gives 4 × 32 × 8 = 1024 bytes.
                ushort memsize = (ushort)(LBUSOperations.ReadEEPROM.Result(_sd, 0x08, 0x01)[0] * MemoryPageSize * 8);
                // A one-byte read at the computed size checks that the device answers at that
                // address. A null reply throws.
                if (LBUSOperations.ReadI2C.Result(_sd, memsize, 0x01) == null)
                    throw new InvalidOperationException();
                return memsize;
            }
        }

        /// <summary>
        /// Reads the event ring oldest first. The marker is the next write address. With Overflow
        /// set the ring has wrapped, so all memsize bytes are read starting at the marker;
        /// otherwise only bytes 0 up to the marker are read. Every record is decoded with the
        /// clock's mask flag.
        /// </summary>
        public DeviceEventEntry[] ReadEvents()
        {
            DeviceClockState state = ReadClockState();
            EventMarker marker = ReadEventMarker();
            int memsize = ReadI2CMemorySize();

            if (marker.Address % DeviceEventSize != 0 || memsize % DeviceEventSize != 0) throw new InvalidOperationException();

            ushort markadr = marker.Address;
            int total = marker.Overflow ? memsize : markadr;
            byte[] eventbuffer = new byte[total];
            ushort readadr = marker.Overflow ? markadr : (ushort)0;
            int lastlen = 0;

            // Example with memsize 1024, marker 96 and Overflow set: the reads cover 96-319,
            // 320-543, 544-767, 768-991, a 32-byte tail up to 1023, then wrap and read 0-95,
            // filling all 1024 bytes. Without Overflow, marker 96 means one 96-byte read from 0,
            // and marker 0 gives an empty array.
            while (lastlen < total)
            {
                // A read stops at the marker when it is behind it, otherwise at the end of memory,
                // so no chunk crosses either boundary.
                int len = readadr < markadr ? markadr - readadr : memsize - readadr;
                if (len > MaxReadBytes) len = MaxReadBytes;

                // The lock is taken per chunk, so other exchanges, such as the lifecycle Ping, can
                // run between chunks.
                lock (_exchangelock)
                {
                    // Take(len) drops the checksum byte that follows each reply's data.
                    LBUSOperations.ReadI2C.Result(_sd, readadr, (byte)len).Take(len).ToArray().CopyTo(eventbuffer, lastlen);
                }

                readadr += (ushort)len;
                if (readadr >= memsize) readadr = 0;
                lastlen += len;
            }

            List<DeviceEventEntry> list = new List<DeviceEventEntry>();
            for (int i = 0; i < total; i += DeviceEventSize)
            {
                list.Add(new DeviceEventEntry(eventbuffer.Skip(i).Take(DeviceEventSize).ToArray(), state.MaskFlag));
            }
            return list.ToArray();
        }

        public DeviceBatteryState ReadBatteryState(ushort address, bool mask)
        {
            // Limited to the 15-bit address range that EventMarker can hold.
            if (address > 32767) throw new ArgumentOutOfRangeException();

            // Any failure, including no reply from the device, gives Unknown instead of an
            // exception.
            try
            {
                DeviceEventEntry entry;
                lock (_exchangelock)
                {
                    entry = new DeviceEventEntry(LBUSOperations.ReadI2C.Result(_sd, address, DeviceEventSize), mask);
                }
                // The flag is bit 7 of the record's minute byte, as decoded by
                // DeviceEventEntry.BatteryLow.
                return entry.BatteryLow
                    ? DeviceBatteryState.Low
                    : DeviceBatteryState.Normal;
            }
            catch (Exception) { return DeviceBatteryState.Unknown; }
        }

        public DateTime InitDevice(DateTime? t = null)
        {
            // The clock is read first so that its control byte and 12/24-hour mode are kept and
            // only the time fields change.
            DeviceClockState state = ReadClockState();

            DateTime dt = DateTime.UtcNow;
            if (t != null) dt = (DateTime)t;

            state.ClockValue = dt;

            // Cut to whole minutes because the EEPROM init time has no seconds.
            DateTime dtinit = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, dt.Kind);

            // The steps run in order and stop at the first failure. The clock is set, then the
            // marker is reset to address 0 without overflow, which empties the ring, then the init
            // time is stored. A false from any step throws, and WriteClockState can also throw on
            // its own.
            if (WriteClockState(state) && WriteEventMarker(new EventMarker()) && WriteInitDateTime(dtinit)) return dtinit;
            else throw new InvalidOperationException("Ошибка инициализации устройства.");
        }

        #endregion
    }
}
