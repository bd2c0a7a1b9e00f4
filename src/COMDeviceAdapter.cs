/*
 * Serial-port adapter. SetActive(true) starts a background thread that about every 1.1 s tries to
 * open the port and, once it is open, pings the device, raising Connect or Disconnect when the
 * result changes. CommandResult is installed as the send delegate. It writes the first command
 * byte with Space parity and the rest with Mark parity, then collects whatever arrives until the
 * line has been quiet for the read timeout. DataReceived resets the quiet counter that
 * CommandResult counts up. SetActive(false) cancels and stops the thread and closes the port.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace WalkMateNumber
{
    internal class COMDeviceAdapter : AdapterBase, IDeviceAdapter, IDisposable
    {
        #region Поля

        private SerialPort _port;
        /// <summary>
        /// Count of 10 ms ticks since data last arrived. DataReceived and CommandResult reset it,
        /// and only CommandResult's wait loop increments it.
        /// </summary>
        private int _idlecnt;

        #endregion


        #region Свойства

        public DeviceAdapterType AdapterType { get { return DeviceAdapterType.COM; } }
        public string Name { get { return _port.PortName; } }
        public bool PortIsOpen { get { return _port.IsOpen; } }

        #endregion


        #region Конструктор

        /// <summary>
        /// The port is created here but not opened; the lifecycle thread opens it once the adapter
        /// is active.
        /// </summary>
        internal COMDeviceAdapter(LogDelegate l, string p) : base(l)
        {
            _port = new SerialPort(p);
            _port.DataReceived += DataReceived;
            _sd = new SendDelegate(CommandResult);
        }
        public void Dispose()
        {
            try
            {
                _port.DataReceived -= DataReceived;
                _port.Dispose();
            }
            catch (Exception e)
            {
                Log("Ошибка освобождения ресурсов COM-порта", e);
            }
        }
        /// <summary>
        /// Also disposes from the finalizer, so the port is released even when Dispose is never
        /// called.
        /// </summary>
        ~COMDeviceAdapter()
        {
            Dispose();
        }

        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Only character arrivals count as line activity; Eof events are ignored.
            if (e.EventType == SerialData.Chars) Interlocked.Exchange(ref _idlecnt, 0x00);
        }

        #endregion


        #region AdapterBase

        /// <summary>
        /// Called from the Active setter while _activelock is held.
        /// </summary>
        protected internal override void SetActive(bool a)
        {
            switch (a)
            {
                case false:
                    if (_lifecyclecancel != null && !_lifecyclecancel.IsCancellationRequested)
                    {
                        _lifecyclecancel.Cancel();
                    }
                    // Gives the loop thread time to see the cancellation before it is aborted. The
                    // timeout stays infinite (-1) until the port is first opened.
                    Thread.Sleep(Math.Max(_port.WriteTimeout * 2, 0));
                    // A thread still running after the pause is aborted.
                    if (_lifecycle != null && _lifecycle.ThreadState != ThreadState.Stopped)
                        _lifecycle.Abort();
                    if (_port != null && _port.IsOpen)
                    {
                        try
                        {
                            // Closing and the Disconnect event happen under _connectedlock so they
                            // cannot interleave with a ping changing the same flag.
                            lock (_connectedlock)
                            {
                                _port.Close();
                                if (_deviceconnected)
                                {
                                    _deviceconnected = false;
                                    RaiseEvent(this, new AdapterEventArgs(AdapterEventType.Disconnect, null));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log(string.Format("Ошибка закрытия порта {0}.", _port.PortName), ex);
                        }
                    }
                    break;
                case true:
                    // A cancelled CancellationTokenSource cannot be reset, so every activation
                    // gets a fresh source and a fresh thread.
                    _lifecyclecancel = new CancellationTokenSource();
                    // The lambda reads _lifecyclecancel when it runs, not when it is created.
                    _lifecycle = new Thread(() => LifeCycle(_lifecyclecancel.Token, _port));
                    _lifecycle.Start();
                    break;
            }
        }

        #endregion


        #region LBUS

        /// <summary>
        /// Ticks every 100 ms until cancelled. Each counter has to pass 9 before its action runs
        /// and then restarts at 0, so opening and pinging each run on every eleventh tick, about
        /// every 1.1 s plus work time. Both actions check _active under _activelock first.
        /// </summary>
        private void LifeCycle(CancellationToken token, SerialPort port)
        {
            int opencnt = 0x00;
            int pingcnt = 0x00;

            while (!token.IsCancellationRequested)
            {
                #region Включение порта

                if (opencnt > 9)
                {
                    opencnt = 0x00;
                    lock (_activelock)
                    {
                        if (_active)
                        {
                            // Opening is only tried while the port is closed; a port that stays
                            // open is left as it is.
                            if (!port.IsOpen)
                            {
                                try
                                {
                                    OpenPort(port);
                                    // A successful open re-arms the one-time failure handling
                                    // below.
                                    if (!_logopenfail) _logopenfail = true;
                                }
                                catch
                                {
                                    // Only the first failure after a success clears the flag and
                                    // raises Disconnect. Later failures in a row change nothing.
                                    if (_logopenfail)
                                    {
                                        _logopenfail = false;
                                        if (_deviceconnected)
                                        {
                                            lock (_connectedlock)
                                            {
                                                _deviceconnected = false;
                                                RaiseEvent(this, new AdapterEventArgs(AdapterEventType.Disconnect, null));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else opencnt++;

                #endregion

                #region Проверка связи с устройством

                if (pingcnt > 9)
                {
                    pingcnt = 0x00;
                    lock (_activelock)
                    {
                        if (_active && port.IsOpen)
                        {
                            try
                            {
                                lock (_connectedlock)
                                {
                                    // The flag changes and events fire only on transitions;
                                    // repeated successes or repeated failures raise nothing.
                                    if (Ping())
                                    {
                                        if (!_deviceconnected)
                                        {
                                            _deviceconnected = true;
                                            RaiseEvent(this, new AdapterEventArgs(AdapterEventType.Connect, null));
                                        }
                                    }
                                    else
                                    {
                                        if (_deviceconnected)
                                        {
                                            _deviceconnected = false;
                                            RaiseEvent(this, new AdapterEventArgs(AdapterEventType.Disconnect, null));
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // An exchange that throws, for example on a port error, is treated
                                // as lost contact.
                                Log(string.Format("Ошибка проверки связи с устройством через порт {0}", port.PortName), e);
                                if (_deviceconnected)
                                {
                                    lock (_connectedlock)
                                    {
                                        _deviceconnected = false;
                                        RaiseEvent(this, new AdapterEventArgs(AdapterEventType.Disconnect, null));
                                    }
                                }
                            }
                        }
                    }
                }
                else pingcnt++;

                #endregion

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sets fixed line settings of 9600 baud, 8 data bits and one stop bit. Parity starts as
        /// Space and CommandResult switches it per byte group. ReadTimeout also sets
        /// CommandResult's quiet period.
        /// </summary>
        private void OpenPort(SerialPort port)
        {
            port.BaudRate = 9600;
            port.DtrEnable = true;
            port.RtsEnable = true;
            port.DataBits = 8;
            port.StopBits = StopBits.One;
            port.Parity = Parity.Space;
            port.ReadTimeout = 400;
            port.WriteTimeout = 500;
            port.Open();
            // Waits one read timeout, 400 ms, after opening before the port is used.
            Thread.Sleep(port.ReadTimeout);
        }

        private byte[] CommandResult(byte[] command)
        {
            // The first byte is sent with Space parity (parity bit 0) and the rest with Mark
            // parity (parity bit 1). The 30 ms pause gives the first byte time to be sent before
            // the setting changes.
            _port.Parity = Parity.Space;
            _port.Write(command, 0, 1);
            Thread.Sleep(30);
            _port.Parity = Parity.Mark;
            _port.Write(command, 1, command.Length - 1);

            // Waits until no characters have arrived for ReadTimeout / 10 ticks of 10 ms: with 400
            // ms that is 40 ticks, about 400 ms of silence. Each incoming chunk resets the count
            // through DataReceived, so a longer reply extends the wait.
            Interlocked.Exchange(ref _idlecnt, 0x00);
            int idlelimit = _port.ReadTimeout / 10;
            while (_idlecnt < idlelimit)
            {
                Thread.Sleep(10);
                Interlocked.Increment(ref _idlecnt);
            }

            // Returns everything buffered. If the device sent nothing this is an empty array,
            // which the length checks in LBUSOperations treat as failure.
            byte[] answer = new byte[_port.BytesToRead];
            _port.Read(answer, 0, answer.Length);

            return answer;
        }

        #endregion
    }
}
