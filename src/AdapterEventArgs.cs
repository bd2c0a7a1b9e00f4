/*
 * Immutable pair of an adapter event's type and optional payload, handed to OnEvent handlers.
 */
namespace WalkMateNumber
{
    internal class AdapterEventArgs
    {
        #region Поля

        private AdapterEventType _type;
        private byte[] _data;

        #endregion


        #region Свойства

        internal AdapterEventType EventType { get { return _type; } }
        /// <summary>
        /// Returns the array passed to the constructor. The shown adapters raise every event with
        /// null here.
        /// </summary>
        internal byte[] Data { get { return _data; } }

        #endregion


        #region Конструктор

        internal AdapterEventArgs(AdapterEventType type, byte[] data)
        {
            _type = type;
            _data = data;
        }

        #endregion
    }
}
