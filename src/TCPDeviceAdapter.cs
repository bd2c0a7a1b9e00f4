/*
 * Adapter that reports the TCP type, an empty name and a port that is never open. All other
 * behaviour comes from AdapterBase.
 */
namespace WalkMateNumber
{
    internal class TCPDeviceAdapter : AdapterBase, IDeviceAdapter
    {
        #region Свойства
        
        public DeviceAdapterType AdapterType { get { return DeviceAdapterType.TCP; } }
        public string Name { get { return string.Empty; } }
        public bool PortIsOpen { get { return false; } }

        #endregion


        #region Конструктор

        internal TCPDeviceAdapter(LogDelegate l) : base(l) { }

        #endregion
    }
}
