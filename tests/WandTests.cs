/*
 * Drives COMDeviceAdapter end to end against the wand program from stubs/wand.sh, running on a
 * pseudo-terminal inside a per-test temporary folder. Each test writes an optional memory image,
 * starts the process, opens the adapter on its port and waits for Connect before any read or
 * write. Adapter events are queued so tests can wait for them in order. Dispose deactivates and
 * disposes the adapter, kills the process if it is still running and deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace WalkMateNumber
{
    /// <summary>
    /// Задачи программы через COMDeviceAdapter, как его использует MainForm, с заглушкой жезла
    /// (stubs/wand.sh) на псевдотерминале во временной папке. Нужен LD_PRELOAD=stubs/ptyserial.so.
    /// </summary>
    public class WandTests : IDisposable
    {
        #region Поля

        /// <summary>
        /// Random folder name, so each test instance has its own image file and port.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "wand-" + Path.GetRandomFileName());
        /// <summary>
        /// Filled from the adapter's event handler. NextEvent takes from it with a timeout.
        /// </summary>
        private readonly BlockingCollection<AdapterEventType> _events = new BlockingCollection<AdapterEventType>();
        private Process _wand;
        private COMDeviceAdapter _adapter;

        private string ImagePath { get { return Path.Combine(_dir, "wand.img"); } }

        #endregion


        #region Заглушка

        /// <summary>
        /// Образ жезла: EEPROM с нулевого адреса, память событий и регистры часов (0x8000).
        /// </summary>
        private static byte[] Image(byte[] eeprom, byte[] events, byte[] clock)
        {
            // Same layout as the wand program: 256 EEPROM bytes, then the 64 KiB I2C space. Events
            // start at 256 and the clock registers at 256 + 0x8000.
            byte[] image = new byte[256 + 0x10000];
            eeprom.CopyTo(image, 0);
            events.CopyTo(image, 256);
            clock.CopyTo(image, 256 + 0x8000);
            return image;
        }

        private static byte[] Event(uint key, bool batteryLow)
        {
            // Eight-byte event: key bytes, then minutes 0x30 (0xB0 with the low-battery bit), hour
            // 0x09, day 0x15 with year remainder 0, and month 0x03.
            return BitConverter.GetBytes(key).Concat(new byte[] { (byte)(batteryLow ? 0xB0 : 0x30), 0x09, 0x15, 0x03 }).ToArray();
        }

        /// <summary>
        /// Hundredths 0, 30 s, 45 min, 21 h, day 15 over the current year's remainder, month 3.
        /// WandDataIsRead expects this time.
        /// </summary>
        private static readonly byte[] Clock = { 0x00, 0x00, 0x30, 0x45, 0x21, (byte)(DateTime.UtcNow.Year % 4 << 6 | 0x15), 0x03 };

        /// <summary>
        /// Запускает заглушку с образом (или без него - тогда она создаёт новый) и ждёт Connect.
        /// </summary>
        private COMDeviceAdapter Connect(byte[] image = null)
        {
            Directory.CreateDirectory(_dir);
            // Without an image the wand program creates a new one: number 1, marker 0, memory 4096
            // bytes.
            if (image != null) File.WriteAllBytes(ImagePath, image);
            string port = Path.Combine(_dir, "ttyWand");
            // The script path is relative to the test build output folder.
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/wand.sh");
            _wand = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}\" \"{1}\" \"{2}\"", script, port, ImagePath)) { UseShellExecute = false });
            // The port link appears once the process has started. The loop polls up to 100 times
            // at 100 ms, about ten seconds.
            for (int i = 0; i < 100 && !File.Exists(port); i++) Thread.Sleep(100);

            _adapter = new COMDeviceAdapter((m, e) => { }, port);
            // Subscribed before activation, so the Connect event cannot be missed.
            _adapter.OnEvent += (a, e) => _events.Add(e.EventType);
            _adapter.Active = true;
            Assert.Equal(AdapterEventType.Connect, NextEvent());
            return _adapter;
        }

        private AdapterEventType? NextEvent()
        {
            AdapterEventType t;
            // After ten seconds null is returned, so a missing event fails the assertion instead
            // of hanging the test.
            return _events.TryTake(out t, 10000) ? t : (AdapterEventType?)null;
        }

        public void Dispose()
        {
            // Each step checks what exists, so cleanup also works after a Connect that failed
            // partway.
            if (_adapter != null)
            {
                _adapter.Active = false;
                _adapter.Dispose();
            }
            if (_wand != null && !_wand.HasExited) _wand.Kill();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        #endregion


        [Fact]
        public void WandIsFoundAndLost()
        {
            Connect();
            // Killing the process closes the port, after which the adapter is expected to report
            // Disconnect.
            _wand.Kill();
            Assert.Equal(AdapterEventType.Disconnect, NextEvent());
        }

        [Fact]
        public void WandDataIsRead()
        {
            byte[] events = Event(1, false).Concat(Event(2, true)).ToArray();
            // EEPROM: year minus 2000, month, day, hour, minute, number 7, marker 0x10 0x00, and
            // size byte 16. Size 16 gives 16 × 256 = 4096 bytes.
            IDeviceAdapter a = Connect(Image(new byte[] { 24, 3, 15, 9, 30, 7, 0x10, 0x00, 16 }, events, Clock));

            Assert.Equal(7, a.ReadDeviceNumber());
            Assert.Equal(4096, a.ReadI2CMemorySize());
            EventMarker em = a.ReadEventMarker();
            Assert.Equal(0x10, em.Address);
            Assert.False(em.Overflow);
            DeviceClockState ds = a.ReadClockState();
            Assert.Equal(new DateTime(DateTime.UtcNow.Year, 3, 15, 21, 45, 30), ds.ClockValue);
            // The install date is taken from the first five EEPROM bytes, the year byte plus 2000.
            Assert.Equal(new DateTime(2024, 3, 15, 9, 30, 0), a.ReadInitDateTime());
            // Marker 0x10 minus 8 is 8, the start of the second event, whose minutes byte has the
            // low-battery bit.
            Assert.Equal(DeviceBatteryState.Low, a.ReadBatteryState((ushort)(em.Address - 8), ds.MaskFlag));
        }

        [Fact]
        public void NumberIsWritten()
        {
            IDeviceAdapter a = Connect();
            Assert.True(a.WriteDeviceNumber(42));
            Assert.Equal(42, a.ReadDeviceNumber());
            Assert.Equal(42, File.ReadAllBytes(ImagePath)[5]);
        }

        [Fact]
        public void WandIsInitialised()
        {
            // Before init the marker is 0x10 with overflow bit 0x80 set.
            IDeviceAdapter a = Connect(Image(new byte[] { 24, 3, 15, 9, 30, 7, 0x10, 0x80, 16 }, new byte[0], Clock));
            DateTime t = new DateTime(DateTime.UtcNow.Year, 5, 6, 7, 8, 9, 500);

            // The install date is kept to the minute. The clock below keeps the 500 ms through its
            // hundredths register.
            Assert.Equal(new DateTime(t.Year, 5, 6, 7, 8, 0), a.InitDevice(t));
            EventMarker em = a.ReadEventMarker();
            Assert.Equal(0, em.Address);
            Assert.False(em.Overflow);
            Assert.Equal(new DateTime(t.Year, 5, 6, 7, 8, 0), a.ReadInitDateTime());
            Assert.Equal(t, a.ReadClockState().ClockValue);
        }

        [Fact]
        public void EventsAreReadOldestFirstAcrossTheWrap()
        {
            // 256 байт памяти (32 события), переполнение, следующая запись - в событие 8.
            byte[] events = Enumerable.Range(0, 32).SelectMany(i => Event((uint)i, false)).ToArray();
            // 32 events of 8 bytes fill 256 bytes (size byte 1). Marker 0x40 = 64 points at event
            // 8 with overflow set. Events 8-31 are therefore oldest, followed by 0-7.
            IDeviceAdapter a = Connect(Image(new byte[] { 24, 3, 15, 9, 30, 7, 0x40, 0x80, 1 }, events, Clock));

            DeviceEventEntry[] read = a.ReadEvents();
            Assert.Equal(Enumerable.Range(8, 24).Concat(Enumerable.Range(0, 8)).Select(i => (uint)i), read.Select(e => e.KeyNumber));
        }
    }
}
