/*
 * Main WPF window that creates the Core, hands it the console logger and printer and itself as the
 * data visualizer, and wires the connection panel's callbacks to firmware and board actions.
 * Boards connect through Core; on success the window adds a registers tab and, if data exists, a
 * quick-run tab to the AvalonDock document pane through AvalonTools. A 100 ms dispatcher timer
 * polls the firmware status and drives each running board's loop. Closing the firmware or the
 * window disconnects boards and removes their temporary tabs first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows.Threading;
using BrimeLor.ServiceFunctions;

namespace BrimeLor
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IDataVisualizer
	{
		private AvalonTools _avalon;
		private Core _core;
		private DispatcherTimer _timer;
		private LayoutDocumentPane ldp;
		/// <summary>
		/// Interval of the polling timer: Timer_Tick runs every 100 ms on the UI thread.
		/// </summary>
		private const int LOOPCALLTIME = 100;  // ms

		/// <summary>
		/// Toggle: a running board is stopped, otherwise it is started.
		/// </summary>
		void BoardStartPressed(BoardCfg cfg)
		{
			if (cfg.IsRunning)
				_core.Stop(cfg);
			else
				_core.Start(cfg);
		}

		void BoardResumePressed(BoardCfg cfg)
		{
			_core.Resume(cfg);
		}

		/// <summary>
		/// A non-null Drv marks a connected board, so pressing disconnects it. On a successful
		/// connect the tabs are created and the saved layout is reloaded; on failure any temporary
		/// tabs for the board are removed.
		/// </summary>
		void BoardConnectPressed(BoardCfg cfg)
		{
			if (cfg.Drv != null)
			{
				_core.BoardDisconnect(cfg);
				_avalon.RemoveTempTabs(cfg);
			}
			else
			{
				if (_core.BoardConnect(cfg))
				{
					CreateRegs(cfg);
					CreateQuickRun(cfg);
					_avalon.LoadCurrentLayout();
				}
				else
					_avalon.RemoveTempTabs(cfg);
			}
		}

		public MainWindow()
		{
			InitializeComponent();
			_core = new Core(new ConsoleLogger(cConsole), new ConsolePrinter(cConsole), ToolsDLL.Instance, this);
			//Use the Service Locator pattern because the all DLLs are created from _core, so we need to pass it to DLLs
			(Application.Current as App).TheCore = _core;

			_core.Log.WriteLine(this.Title);
			// Init runs before the connection control receives the core and its callbacks.
			_core.Init();

			cCtrlConnect.Connect(_core);
			cCtrlConnect.FWConnectPressed = FWConnectPressed;
			cCtrlConnect.BoardConnectPressed = BoardConnectPressed;
			cCtrlConnect.BoardStartPressed = BoardStartPressed;
			cCtrlConnect.BoardResumePressed = BoardResumePressed;
			cCtrlConnect.BoardPowerPressed = _core.ReadPower;
			cCtrlConnect.GetCurrentContentId = GetCurrentContentId;
			cCtrlConnect.Init();

			// FirstOrDefault yields null when the layout has no document pane, and the lines below
			// use ldp directly.
			ldp = cDockManager.Layout.Descendents().OfType<LayoutDocumentPane>().FirstOrDefault();
			_avalon = new AvalonTools(cDockManager, ldp);

			// Hidden placeholder tab with ContentId "TMP", registered as the start tab.
			LayoutAnchorable LA = new LayoutAnchorable() { CanClose = false, CanHide = true, CanFloat = false, Title = "", ContentId = "TMP" };
			LA.IsVisible = false;
			ldp.Children.Add(LA);
			_avalon.SetStartTab(LA);

			_timer = new DispatcherTimer();
			_timer.Tick += Timer_Tick;
			_timer.Interval = new TimeSpan(0, 0, 0, 0, LOOPCALLTIME);
			_timer.Start();

			_avalon.LoadCurrentLayout();

			Title = "SonicLink";

		}

		

		private void FWConnectPressed()
		{
			DoFWConnect();
		}

		/// <summary>
		/// With the firmware running, boards are disconnected and the firmware closed before the
		/// core itself is closed.
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			if (_core.DLL.IsRunning)
			{
				DoFWClose();
				_core.FWClose();
			}
			_core.Close();
		}

		/// <summary>
		/// Toggles the firmware and returns the result of FWOpen or FWClose. FF ends enabled only
		/// while the firmware is not opened, which overrides the values set in either branch.
		/// </summary>
		private bool DoFWConnect()
		{
			bool res;
			if (_core.DLL.IsRunning)
			{
				DoFWClose();
				res = _core.FWClose();
				FF.IsEnabled = true;
			}
			else
			{
				res = _core.FWOpen();
				FF.IsEnabled = false;
			}
			FF.IsEnabled = !_core.FW.IsOpened;
			cCtrlConnect.UpdateInterface();
			cCtrlConnect.UpdateCfgs(false);
			return res;
		}

		private void DoFWClose()
		{
			foreach (var cfg in _core.ActiveCfgs)
				if (cfg.Drv != null)
				{
					_core.BoardDisconnect(cfg);
					_avalon.RemoveTempTabs(cfg);
				}
		}

		/// <summary>
		/// A failed firmware check throws, naming the failing DLL function and its message when one
		/// was recorded. Each connected, running board then runs one loop step; a false result
		/// stops it through the connection control and logs it.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			if (!_core.CheckFWStatus())
			{
				string msg;
				if (_core.DLL.LastErrorDLLFunc != null)
					msg = "IDL Tools DLL error in function '" + _core.DLL.LastErrorDLLFunc.Name + "\r\n" +
						  _core.DLL.LastErrorDLLFunc.ErrorMessage;
				else
					msg = "IDL Tools DLL was terminated.";
				throw new Exception(msg);
			}

			foreach (var cfg in _core.Cfgs)
				if (cfg.Drv != null && cfg.IsRunning)
					if (!cfg.Drv.Loop())
					{
						cCtrlConnect.BoardAction(BoardCfgControl.UpdateBoardCfgControlAction.Stop, cfg);
						_core.Log.WriteLine("Loop error. Sensor '" + cfg.Id + "' stopped.");
					}

		}

		string GetCurrentContentId()
		{
			return _avalon.GetCurrentContentId();
		}

		/// <summary>
		/// The tab is titled with the board's display id.
		/// </summary>
		ISensorDataReciver CreateNewTab(object content, BoardBase sender, SensorDataFormat format)
		{
			var cfg = _core.Cfgs.Find(sender);
			//cfg.displayId is for 'board type' + 'board id' for example: 16_121
			//or unvisualId (like 18) + channel number		
			return _avalon.AddTempTab(cfg, content, cfg.displayId, format, _core.Log);
		}

		public ISensorDataReciver CreateTable(BoardBase sender, SensorDataFormat format)
		{
			return CreateNewTab(new DataControl(), sender, format);
		}

		public ISensorDataReciver CreatePlot(BoardBase sender, SensorDataFormat format)
		{
			// Matching is case-insensitive: range and amplitude plots use 150 points, ascan uses
			// the board's IQSize, and any other name gets a default plot.
			switch (format.Name.ToLower()) 
			{
				case "range":
					return CreateNewTab(new PlotControl(format.Name, sender.GetSettings().FSR_Options, 150), sender, format);
				case "amplitude":
					return CreateNewTab(new PlotControl(format.Name, sender.GetSettings().FSR_Options, 150), sender, format);
				case "ascan":
					return CreateNewTab(new PlotControl(format.Name, sender.GetSettings().FSR_Options, sender.GetSettings().IQSize), sender, format);
				default:
					return CreateNewTab(new PlotControl(), sender, format);
			}
		}

		/// <summary>
		/// Loads the register database named in the board info, passes it to the driver, then opens
		/// it as a tab; NaN width lets the control size automatically.
		/// </summary>
		public void CreateRegs(BoardCfg cfg)
		{
			RegistersControl regCtrl = new RegistersControl(cfg.Drv);
			regCtrl.HorizontalAlignment = HorizontalAlignment.Stretch;
			regCtrl.Width = double.NaN;
			cfg.Regs = regCtrl.LoadRegsDatabase(cfg.Info.GetFullFileName(cfg.Info.RegsFile));
			cfg.Drv.SetRegsDB(cfg.Regs.DB);

			CreateNewTab(regCtrl, cfg.Drv, new SensorDataFormat(regCtrl.Title));
		}

		public void CreateQuickRun(BoardCfg cfg)
		{
			// No quick-run tab is created when the board has no quick-run data.
			if (cfg.Drv.QuickRunData.IsEmpty)
				return;

			QuickRunControl quickRunCtrl = new QuickRunControl(cfg.Drv.QuickRunData);
			quickRunCtrl.HorizontalAlignment = HorizontalAlignment.Stretch;
			quickRunCtrl.Width = double.NaN;

			CreateNewTab(quickRunCtrl, cfg.Drv, new SensorDataFormat(quickRunCtrl.Title));
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void Troubleshooting_Click(object sender, RoutedEventArgs e)
		{
			MessageBox.Show("To Be Added");
		}

		private void RNotes_Click(object sender, RoutedEventArgs e)
		{
			
			HelpViewer helpWindow = new HelpViewer();
			helpWindow.Show();
		}

		private void FF_Click(object sender, RoutedEventArgs e)
		{
			// Flash runs synchronously, so the wait cursor stays until it returns.
			this.Cursor = Cursors.Wait;
			_core.Flash();
			this.Cursor = Cursors.Arrow;
		}

		private void About_Click(object sender, RoutedEventArgs e)
		{
			AboutBrimeLor aboutWindow = new AboutBrimeLor();
			aboutWindow.Show();
		}
	}
}
