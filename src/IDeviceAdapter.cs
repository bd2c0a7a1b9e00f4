/*
 * Declares the delegates, enums and adapter interface through which the form reaches a device on a
 * port. An adapter announces device connect and disconnect through OnEvent. It also offers reads
 * and writes of the device number, initialization time, clock state, event marker, battery state,
 * memory size and events.
 */
using System;

namespace WalkMateNumber
{
    public delegate void LogDelegate(string message, Exception e=null);
    delegate byte[] SendDelegate(byte[] data);

    enum DeviceAdapterType
    {
        COM, TCP
    }

    enum AdapterEventType
    {
        Connect, Disconnect
    }

    delegate void AdapterEventHandler(IDeviceAdapter adapter, AdapterEventArgs e);

    enum DeviceBatteryState
    {
        Unknown, Normal, Low
    }

    interface IDeviceAdapter
    {
        DeviceAdapterType AdapterType { get; }
        string Name { get; }
        bool Active { get; set; }
        bool PortIsOpen{get;}
        bool DeviceConnected{get;}
        Guid? DeviceTag { get; set; }
        int? DeviceNumber { get; set; }
        bool DeviceProcessed { get; set; }
        event AdapterEventHandler OnEvent;
        bool Ping();
        //чтение номера устройства
        int ReadDeviceNumber();
        bool WriteDeviceNumber(byte number);
        DateTime ReadInitDateTime();
        bool WriteInitDateTime(DateTime dt);
        DateTime InitDevice(DateTime? t = null);
        DeviceClockState ReadClockState();
        bool WriteClockState(DeviceClockState state);
        EventMarker ReadEventMarker();
        bool WriteEventMarker(EventMarker marker);
        /// <summary>
        /// The form passes the address of the last written event and the clock state's MaskFlag
        /// here; with no events it doesn't call this at all.
        /// </summary>
        DeviceBatteryState ReadBatteryState(ushort address, bool mask);
        /// <summary>
        /// The form divides this value by AdapterBase.DeviceEventSize to get the memory size in
        /// events.
        /// </summary>
        ushort ReadI2CMemorySize();
        DeviceEventEntry[] ReadEvents();
    }
}
