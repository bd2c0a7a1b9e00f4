/*
 * Window that finds devices on serial ports, shows the data of a single connected device, and lets
 * the user write its number or initialize it. A Windows device-change message restarts a countdown
 * in _changecnt. DetectLoop, on its own thread, lowers the countdown every 500 ms and calls Scan
 * once it reaches zero. Scan rebuilds one COMDeviceAdapter per port name and routes their Connect
 * and Disconnect events to ProcessEvent. ProcessEvent keeps the list of connected names and reads
 * the device when exactly one is connected. Device work runs off the UI thread under the _ports
 * lock and reaches the controls through the captured synchronization context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace WalkMateNumber
{
    public class MainForm : Form
    {
        /// <summary>
        /// Set in the constructor; Log, InterfaceOn, Hourglass and ShowDeviceData go through it
        /// because they are called from worker threads and adapter events.
        /// </summary>
        SynchronizationContext _uicontext;
        Thread _detectloop;

        #region Logging

        /// <summary>
        /// Appends the exception message and inner exception, then posts a tooltip shown for 5000
        /// ms with an error or info icon. If posting throws, for instance while _uicontext is still
        /// null because the constructor failed, a message box is shown instead.
        /// </summary>
        void Log(string msg, Exception e=null)
        {
            try
            {
                if (e != null)
                {
                    msg = msg + "\nСообщение: " + e.Message;
                    if(e.InnerException!=null)
                        msg = msg + "\nВнутреннее исключение: " + e.InnerException;
                }
                _uicontext.Post(new SendOrPostCallback(
                    a =>
                    {
                        UserTip.ToolTipIcon = (e == null) ? ToolTipIcon.Info : ToolTipIcon.Error;
                        UserTip.ToolTipTitle = (e == null) ? "Информация" : "Ошибка";
                        UserTip.Show(msg, this, 10, 100, 5000);
                    }), null);
            }
            catch
            {
                MessageBox.Show(msg, Text, MessageBoxButtons.OK, (e == null) ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
        }
        #endregion

        #region USB

        /// <summary>
        /// Win32 device-change message and the wParam codes it handles; other codes pass straight
        /// to the base handler.
        /// </summary>
        const int WM_DEVICECHANGE = 0x219;
        const int DBT_DEVNODES_CHANGED = 0x0007;
        const int DBT_DEVICEARRIVAL = 0x8000;
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        #endregion

        /// <summary>
        /// Countdown in 500 ms ticks. A value above 0 is waiting, 0 means a scan is due on the next
        /// tick, and -1 or lower means the scan is done. Example: 20 ticks give about 10 s of quiet
        /// after the last change before scanning.
        /// </summary>
        int _changecnt = 0; //количество циклов ожидания до поиска, меньше 0 - поиск выполнен
        /// <summary>
        /// Limits the "hardware changed" notice to one per burst of messages; DetectLoop sets it
        /// back to true just before scanning.
        /// </summary>
        bool _log = true;   //показывать сообщение
        /// <summary>
        /// Each listed code restarts the countdown at 20, so a burst of messages only prolongs the
        /// delay. The notice and the wait screen appear only on the first message after a finished
        /// scan.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            //Устройство подключено/отключено
            if (m.Msg == WM_DEVICECHANGE)
            {
                int DevicesEvent = (int)m.WParam;
                switch (DevicesEvent)
                {
                    case DBT_DEVNODES_CHANGED:
                    case DBT_DEVICEARRIVAL:
                    case DBT_DEVICEREMOVECOMPLETE:
                        if (_changecnt < 0 && _log)
                        {
                            _log = false;
                            Log("Изменилось подключённое оборудование");
                            InterfaceOn(false, "Подождите...");
                        }
                        //задержка на стабилизацию подключения
                        Interlocked.Exchange(ref _changecnt, 20);
                        break;
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Switches between the full-size status label and the control panel. The text is applied
        /// only when hiding the panel; a null text keeps the previous message.
        /// </summary>
        void InterfaceOn(bool on, string bigtext = null)
        {
            _uicontext.Post(new SendOrPostCallback(
                a =>
                {
                    if (bigtext != null)
                        if(!on)
                            BigLabel.Text = bigtext;
                    BigLabel.Visible = !on;
                    ControlPanel.Visible = on;
                }), null);
        }

        #region Device

        /// <summary>
        /// Rebuilt by every Scan. Locking on it keeps scanning, closing, writing and initializing
        /// from overlapping on the ports.
        /// </summary>
        List<COMDeviceAdapter> _ports = new List<COMDeviceAdapter>();   //обнаруженные адаптеры
        /// <summary>
        /// Signalled on each counted Connect to end the 10-second wait started by Scan early.
        /// </summary>
        AutoResetEvent _connect = new AutoResetEvent(false);
        /// <summary>
        /// Names of adapters that reported a device, in connect order; the form works only when it
        /// holds exactly one.
        /// </summary>
        List<string> _connected = new List<string>();

        /// <summary>
        /// Reads all values on the calling thread, then fills the labels through a synchronous
        /// Send. Memory size and event count are byte sizes divided by DeviceEventSize. Example:
        /// with 8-byte events, 8192 bytes of memory and the marker at 80, that gives 1024 events
        /// and evcount 10. With overflow, evcount is shown as lost events and the full memory as
        /// the event count. With iface false the panel stays as it is, as InitBtn_Click needs.
        /// </summary>
        void ShowDeviceData(IDeviceAdapter a, bool iface = true)
        {
            try
            {
                if (iface)
                    InterfaceOn(false, "Чтение данных...");

                int devnum = a.ReadDeviceNumber();
                int memsize = a.ReadI2CMemorySize() / AdapterBase.DeviceEventSize;
                EventMarker em = a.ReadEventMarker();
                DeviceClockState ds = a.ReadClockState();
                DateTime initt = a.ReadInitDateTime();
                DeviceBatteryState battery = DeviceBatteryState.Unknown;
                int evcount = em.Address / AdapterBase.DeviceEventSize;
                // Battery state comes from the last written event, 8 bytes before the marker.
                // After a wrap at address 0 it is the last event of the memory. Without overflow
                // and at address 0 there are no events, so the state stays Unknown.
                if (em.Overflow)
                    battery = a.ReadBatteryState((em.Address == 0) ? (ushort)((memsize - 1) * AdapterBase.DeviceEventSize) : (ushort)(em.Address - AdapterBase.DeviceEventSize), ds.MaskFlag);
                else
                    if (em.Address != 0)
                        battery = a.ReadBatteryState((ushort)(em.Address - AdapterBase.DeviceEventSize), ds.MaskFlag);
                _uicontext.Send(new SendOrPostCallback(
                        d =>
                        {
                            ControlPanel.Text = a.Name;
                            AddressUpDown.Value = devnum;
                            // The word ending depends only on whether the count is exactly 1024.
                            MemorySizeLabel.Text = string.Format("Размер памяти: {0} событи{1}", memsize, (memsize==1024)?"я":"й");
                            OverflowLabel.Text = em.Overflow ? string.Format("Память переполнена (потеряно событий: {0})", evcount) : "Переполнения памяти нет";
                            EventCountLabel.Text = string.Format("Событий в памяти: {0}", em.Overflow ? memsize : evcount);
                            BatteryLabel.Text = string.Format("Состояние батареи: {0}",
                                battery == DeviceBatteryState.Normal ? "норма" : battery == DeviceBatteryState.Low ? "разряжена" : "неизвестно, нет событий");
                            // Formatting ClockValue is guarded so that an unusable clock reading
                            // shows fixed text instead of aborting the rest of the update.
                            try
                            {
                                ClockLabel.Text = string.Format("Показания часов: {0}", ds.ClockValue);
                            }
                            catch
                            {
                                ClockLabel.Text = "Показания часов: недопустимое значение";
                            }
                            InitLabel.Text = string.Format("Инициализирован: {0}", initt);
                        }), null);
                if (iface)
                    InterfaceOn(true, null);
            }
            catch (Exception e)
            {
                // Any failed read leaves the panel hidden with a short error text until the next
                // event or scan.
                Log("Ошибка чтения жезла", e);
                InterfaceOn(false, "Ошибка");
            }
        }

        /// <summary>
        /// Called from adapter events; lock(this) serializes them, and ShowDeviceData runs inside
        /// the lock. A Connect that arrives during a countdown is ignored because the coming Scan
        /// rebuilds every adapter and list. A Disconnect is always applied.
        /// </summary>
        void ProcessEvent(IDeviceAdapter a, AdapterEventArgs e)
        {
            lock (this)
            {
                switch (e.EventType)
                {
                    case AdapterEventType.Connect:
                        if (_changecnt < 0)
                        {
                            _connected.Add(a.Name);
                            // Signalling first stops Scan's waiting thread from showing the
                            // "connect a device" prompt over this one.
                            _connect.Set();
                            InterfaceOn(false, "Подождите...");
                            if (_connected.Count == 1)
                            {
                                ShowDeviceData(a);
                            }
                            else
                            {
                                InterfaceOn(false, "Отключите лишние жезлы");
                            }
                        }
                        break;
                    case AdapterEventType.Disconnect:
                        // Removing a name that was never added, such as after an ignored Connect,
                        // leaves the list unchanged.
                        _connected.Remove(a.Name);
                        if (_connected.Count < 1)
                        {
                            if (_changecnt < 0)
                                InterfaceOn(false, "Подключите жезл");
                            else
                                InterfaceOn(false, "Подождите...");
                        }
                        else
                        {
                            if (_connected.Count == 1)
                            {
                                // ControlPanel.Text holds the name of the adapter last shown. If
                                // the one left is a different adapter it is read again; otherwise
                                // the panel is just shown again.
                                if (_connected[0] != ControlPanel.Text)
                                {
                                    ShowDeviceData(_ports.Find(item => item.Name == _connected[0]));
                                }
                                else
                                    InterfaceOn(true);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the DetectLoop thread. It drops the old adapters, one failure being logged
        /// without stopping the rest, and creates and activates one adapter per current port name.
        /// It then starts a thread that waits up to 10 s for a device.
        /// </summary>
        void Scan()
        {
            try
            {
                InterfaceOn(false, "Проверка оборудования...");
                lock (_ports)
                {
                    //отбрасываем неактуальные адаптеры
                    foreach (var item in _ports)
                    {
                        try
                        {
                            // Unsubscribing before deactivating keeps events raised while a port
                            // closes out of ProcessEvent.
                            item.OnEvent -= ProcessEvent;
                            item.Active = false;
                        }
                        catch (Exception e)
                        {
                            Log(string.Format("Ошибка отключения порта {0}", item.Name), e);
                        }
                    }
                    _ports.Clear();
                    _connected.Clear();
                    //заполняем через обнаружение доступных адаптеров
                    string[] ports = System.IO.Ports.SerialPort.GetPortNames();
                    foreach (string portName in ports)
                    {
                        COMDeviceAdapter a = new COMDeviceAdapter(Log, portName);
                        // Subscribing before activation lets ProcessEvent receive any event raised
                        // while the adapter starts.
                        a.OnEvent += ProcessEvent;
                        a.Active = true;
                        _ports.Add(a);
                    }
                    //ждём жезла
                    new Thread(new ThreadStart(
                        () =>
                        {
                            try
                            {
                                // Reset clears a signal left from an earlier Connect. The wait's
                                // result isn't used: whether signalled or timed out, the decision
                                // rests on _connected.Count.
                                _connect.Reset();
                                _connect.WaitOne(10000);
                                // The _changecnt check keeps this prompt from replacing the wait
                                // screen when a new hardware change has started meanwhile.
                                if (_connected.Count == 0 && _changecnt < 0) InterfaceOn(false, "Подключите жезл");
                            }
                            catch { }
                        })).Start();
                }
            }
            catch (Exception e)
            {
                Log("Ошибка обнаружения оборудования", e);
            }            
        }

        /// <summary>
        /// Cancelled on close and again in Dispose to end DetectLoop.
        /// </summary>
        CancellationTokenSource _work = new CancellationTokenSource();
        /// <summary>
        /// Ticks every 500 ms. After a change sets 20, twenty ticks bring the counter to 0. The
        /// next tick moves it to -1 and runs Scan on this thread, so the loop pauses during the
        /// scan. While negative, ticks do nothing. The counter starts at 0, so the first tick scans
        /// at once.
        /// </summary>
        void DetectLoop()
        {
            try
            {
                while (!_work.IsCancellationRequested)
                {
                    if (_changecnt > 0)
                    {
                        Interlocked.Decrement(ref _changecnt);
                        //задержка, пока не закончатся переходные процессы
                    }
                    else
                        if (_changecnt > -1)
                        {
                            Interlocked.Decrement(ref _changecnt);
                            _log = true;
                            //проверить оборудование
                            Scan();
                        }
                    Thread.Sleep(500);
                }
            }
            catch (Exception e)
            {
                Log("Ошибка рабочего цикла", e);
            }
        }

        #endregion

        #region Constructor & UI

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// SynchronizationContext.Current is read after InitializeComponent, by which time creating
        /// controls has installed the WinForms context on the UI thread.
        /// </summary>
        internal MainForm()
        {
            try
            {
                InitializeComponent();
                _uicontext = SynchronizationContext.Current;
                // The loop notices cancellation at most one 500 ms tick after _work is cancelled.
                _detectloop = new Thread(new ThreadStart(()=>DetectLoop()));
                _detectloop.Start();
            }
            catch (Exception e)
            {
                Log("Ошибка запуска приложения", e);
            }
        }

        /// <summary>
        /// Ports are released on a separate thread because taking the _ports lock could wait for a
        /// long device operation. Setting the counter above 0 makes the Connect handlers ignore late
        /// events and keeps DetectLoop from scanning again before it stops.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            //отключаем управление COM-портами
            new Thread(new ThreadStart(
                ()=>
                {
                    Interlocked.Exchange(ref _changecnt, int.MaxValue);
                    lock (_ports)
                    {
                        foreach (var item in _ports)
                        {
                            try
                            {
                                item.OnEvent -= ProcessEvent;
                                item.Active = false;
                            }
                            catch { }
                        }
                    }
                })).Start();
            // Cancelled on the UI thread right away, so DetectLoop stops without waiting for the
            // ports to be released.
            _work.Cancel();
        }

        /// <summary>
        /// Runs on a worker thread under the _ports lock and writes to the adapter whose name the
        /// panel shows. AddressUpDown is limited to 1–255, so the byte cast keeps the value. A
        /// false result is logged with a new exception only so that the tip shows as an error.
        /// </summary>
        private void WriteButton_Click(object sender, EventArgs e)
        {
            new Thread(new ThreadStart(
                () =>
                {
                    lock (_ports)
                    {
                        try
                        {
                            Hourglass(true);
                            IDeviceAdapter da = _ports.Find(item => item.Name == ControlPanel.Text);
                            if(da.WriteDeviceNumber((byte)AddressUpDown.Value))
                                Log("Номер жезла записан");
                            else
                                Log("Не удалось записать номер жезла", new InvalidOperationException());
                            Hourglass(false);
                        }
                        catch (Exception ex)
                        {
                            Hourglass(false);
                            Log("Ошибка записи номера жезла", ex);
                        }
                    }
                })).Start();
        }

        /// <summary>
        /// Writes the current local time, then re-reads the device with iface false so the panel
        /// stays visible. The wait cursor covers both steps.
        /// </summary>
        private void InitBtn_Click(object sender, EventArgs e)
        {
            new Thread(new ThreadStart(
                () =>
                {
                    lock (_ports)
                    {
                        try
                        {
                            IDeviceAdapter da = _ports.Find(item => item.Name == ControlPanel.Text);
                            Log("Инициализация, подождите...");
                            Hourglass(true);
                            da.InitDevice(DateTime.Now);
                            ShowDeviceData(da, false);
                            Log("Жезл инициализирован");
                            Hourglass(false);
                        }
                        catch (Exception ex)
                        {
                            Hourglass(false);
                            Log("Ошибка инициализации жезла", ex);
                        }
                    }
                })).Start();
        }
        /// <summary>
        /// Posts the change so it can be called from worker threads; a failure inside the callback
        /// is logged instead of thrown on the UI thread.
        /// </summary>
        void Hourglass(bool p)
        {
            try
            {
                _uicontext.Post(new SendOrPostCallback(
                    (a) =>
                    {
                        try
                        {
                            UseWaitCursor = p;
                            Cursor = p ? Cursors.WaitCursor : Cursors.Default;
                        }
                        catch (Exception ex)
                        {
                            Log("Ошибка переключения курсора", ex);
                        }
                    }), null);
            }
            catch (Exception e)
            {
                Log("Ошибка показа ожидания", e);
            }
        }

        /// <summary>
        /// FormClosed has usually cancelled _work already; cancelling again has no effect before
        /// the source is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                _work.Cancel();
                _work.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel starts hidden and BigLabel fills the form, so the status text shows until a
        /// device has been read.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.ControlPanel = new System.Windows.Forms.GroupBox();
            this.InitBtn = new System.Windows.Forms.Button();
            this.BatteryLabel = new System.Windows.Forms.Label();
            this.ClockLabel = new System.Windows.Forms.Label();
            this.WriteButton = new System.Windows.Forms.Button();
            this.NumberLabel = new System.Windows.Forms.Label();
            this.InitLabel = new System.Windows.Forms.Label();
            this.EventCountLabel = new System.Windows.Forms.Label();
            this.OverflowLabel = new System.Windows.Forms.Label();
            this.MemorySizeLabel = new System.Windows.Forms.Label();
            this.AddressUpDown = new System.Windows.Forms.NumericUpDown();
            this.BigLabel = new System.Windows.Forms.Label();
            this.UserTip = new System.Windows.Forms.ToolTip(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.ControlPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AddressUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // ControlPanel
            // 
            this.ControlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ControlPanel.Controls.Add(this.InitBtn);
            this.ControlPanel.Controls.Add(this.BatteryLabel);
            this.ControlPanel.Controls.Add(this.ClockLabel);
            this.ControlPanel.Controls.Add(this.WriteButton);
            this.ControlPanel.Controls.Add(this.NumberLabel);
            this.ControlPanel.Controls.Add(this.InitLabel);
            this.ControlPanel.Controls.Add(this.EventCountLabel);
            this.ControlPanel.Controls.Add(this.OverflowLabel);
            this.ControlPanel.Controls.Add(this.MemorySizeLabel);
            this.ControlPanel.Controls.Add(this.AddressUpDown);
            this.ControlPanel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ControlPanel.Location = new System.Drawing.Point(12, 11);
            this.ControlPanel.Name = "ControlPanel";
            this.ControlPanel.Size = new System.Drawing.Size(260, 204);
            this.ControlPanel.TabIndex = 0;
            this.ControlPanel.TabStop = false;
            this.ControlPanel.Visible = false;
            // 
            // InitBtn
            // 
            this.InitBtn.Location = new System.Drawing.Point(141, 93);
            this.InitBtn.Name = "InitBtn";
            this.InitBtn.Size = new System.Drawing.Size(113, 23);
            this.InitBtn.TabIndex = 12;
            this.InitBtn.Text = "Инициализировать";
            this.InitBtn.UseVisualStyleBackColor = true;
            this.InitBtn.Click += new System.EventHandler(this.InitBtn_Click);
            // 
            // BatteryLabel
            // 
            this.BatteryLabel.AutoSize = true;
            this.BatteryLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.BatteryLabel.Location = new System.Drawing.Point(6, 178);
            this.BatteryLabel.Name = "BatteryLabel";
            this.BatteryLabel.Size = new System.Drawing.Size(110, 15);
            this.BatteryLabel.TabIndex = 11;
            this.BatteryLabel.Text = "Состояние батареи:";
            // 
            // ClockLabel
            // 
            this.ClockLabel.AutoSize = true;
            this.ClockLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ClockLabel.Location = new System.Drawing.Point(6, 124);
            this.ClockLabel.Name = "ClockLabel";
            this.ClockLabel.Size = new System.Drawing.Size(100, 15);
            this.ClockLabel.TabIndex = 10;
            this.ClockLabel.Text = "Показания часов:";
            // 
            // WriteButton
            // 
            this.WriteButton.Location = new System.Drawing.Point(141, 12);
            this.WriteButton.Name = "WriteButton";
            this.WriteButton.Size = new System.Drawing.Size(113, 24);
            this.WriteButton.TabIndex = 9;
            this.WriteButton.Text = "Записать";
            this.WriteButton.UseVisualStyleBackColor = true;
            this.WriteButton.Click += new System.EventHandler(this.WriteButton_Click);
            // 
            // NumberLabel
            // 
            this.NumberLabel.AutoSize = true;
            this.NumberLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.NumberLabel.Location = new System.Drawing.Point(6, 16);
            this.NumberLabel.Name = "NumberLabel";
            this.NumberLabel.Size = new System.Drawing.Size(81, 15);
            this.NumberLabel.TabIndex = 8;
            this.NumberLabel.Text = "Номер жезла:";
            // 
            // InitLabel
            // 
            this.InitLabel.AutoSize = true;
            this.InitLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.InitLabel.Location = new System.Drawing.Point(6, 151);
            this.InitLabel.Name = "InitLabel";
            this.InitLabel.Size = new System.Drawing.Size(104, 15);
            this.InitLabel.TabIndex = 7;
            this.InitLabel.Text = "Инициализирован:";
            // 
            // EventCountLabel
            // 
            this.EventCountLabel.AutoSize = true;
            this.EventCountLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.EventCountLabel.Location = new System.Drawing.Point(6, 97);
            this.EventCountLabel.Name = "EventCountLabel";
            this.EventCountLabel.Size = new System.Drawing.Size(132, 15);
            this.EventCountLabel.TabIndex = 6;
            this.EventCountLabel.Text = "Событий в памяти: 4096";
            // 
            // OverflowLabel
            // 
            this.OverflowLabel.AutoSize = true;
            this.OverflowLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.OverflowLabel.Location = new System.Drawing.Point(6, 70);
            this.OverflowLabel.Name = "OverflowLabel";
            this.OverflowLabel.Size = new System.Drawing.Size(143, 15);
            this.OverflowLabel.TabIndex = 5;
            this.OverflowLabel.Text = "Переполнения памяти нет";
            // 
            // MemorySizeLabel
            // 
            this.MemorySizeLabel.AutoSize = true;
            this.MemorySizeLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.MemorySizeLabel.Location = new System.Drawing.Point(6, 43);
            this.MemorySizeLabel.Name = "MemorySizeLabel";
            this.MemorySizeLabel.Size = new System.Drawing.Size(91, 15);
            this.MemorySizeLabel.TabIndex = 4;
            this.MemorySizeLabel.Text = "Размер памяти:";
            // 
            // AddressUpDown
            // 
            this.AddressUpDown.Location = new System.Drawing.Point(93, 14);
            this.AddressUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.AddressUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.AddressUpDown.Name = "AddressUpDown";
            this.AddressUpDown.Size = new System.Drawing.Size(42, 20);
            this.AddressUpDown.TabIndex = 3;
            this.AddressUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // BigLabel
            // 
            this.BigLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BigLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 24F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.BigLabel.Location = new System.Drawing.Point(0, 0);
            this.BigLabel.Name = "BigLabel";
            this.BigLabel.Size = new System.Drawing.Size(284, 227);
            this.BigLabel.TabIndex = 1;
            this.BigLabel.Text = "Подождите...";
            this.BigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 227);
            this.Controls.Add(this.ControlPanel);
            this.Controls.Add(this.BigLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Параметры Ход-Теста";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.ControlPanel.ResumeLayout(false);
            this.ControlPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.AddressUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Its Text doubles as the name of the adapter currently shown; the write and init handlers
        /// and ProcessEvent find adapters by it.
        /// </summary>
        private GroupBox ControlPanel;
        private NumericUpDown AddressUpDown;
        private Label BigLabel;
        private ToolTip UserTip;
        private Label NumberLabel;
        private Label InitLabel;
        private Label EventCountLabel;
        private Label OverflowLabel;
        private Label MemorySizeLabel;
        private Button WriteButton;
        private Label ClockLabel;
        private System.Windows.Forms.Timer timer1;
        private Label BatteryLabel;
        private Button InitBtn;

        #endregion
    }
}
