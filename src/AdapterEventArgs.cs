namespace WalkMateNumber
{
    /// <summary>
    /// Immutable event type plus an optional payload. Connect and Disconnect pass null.
    /// </summary>
    internal class AdapterEventArgs
    {
        #region Поля

        private AdapterEventType t;
        private byte[] d;

        #endregion


        #region Свойства

        internal AdapterEventType EventType { get { return t; } }
        internal byte[] Data { get { return d; } }

        #endregion


        #region Конструктор

        internal AdapterEventArgs(AdapterEventType type, byte[] data)
        {
            t = type;
            d = data;
        }

        #endregion
    }
}
