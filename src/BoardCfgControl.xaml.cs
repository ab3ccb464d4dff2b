/*
 * Per-board panel that shows one BoardCfg and its firmware state through button enablement and a
 * coloured ID label, and passes every button press to the owner's callback. The control changes no
 * board state itself: each handler hands itself, an action and the config to the delegate, and the
 * receiver does the work. The display only changes when UpdateControls runs, which the constructor
 * does once and which must be called again after any state change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeLor {
    /// <summary>
    /// BoardCfgControl.xaml の相互作用ロジック
    /// </summary>
    public partial class BoardCfgControl : UserControl {
        public enum UpdateBoardCfgControlAction {
            Settings,
            OpenClose,
            Start,
            Resume,
            Stop,
            Delete,
            Power,
        }

        /// <summary>
        /// Callback that receives the control, the requested action and the board config.
        /// </summary>
        public delegate void UpdateBoardCfgControlProc (BoardCfgControl sender, UpdateBoardCfgControlAction a, BoardCfg cfg);

        private BoardCfg _cfg;

        private FirmwareInfo _fw;

        private UpdateBoardCfgControlProc _proc;

        private Brush _off;
        private Brush _on;
        private Brush _started;
        private Brush _default;

        public BoardCfgControl(FirmwareInfo fw,  BoardCfg cfg, UpdateBoardCfgControlProc proc) {
            InitializeComponent();
            _cfg = cfg;
            _proc = proc;
            _fw = fw;

            // Pale tints: reddish when the firmware is closed, greenish when a driver exists but
            // is not running, bluish while running, and plain white when the firmware is open with
            // no driver.
            _off = new SolidColorBrush(Color.FromRgb(252, 239, 239));
            _on = new SolidColorBrush(Color.FromRgb(241, 252, 239));
            _default = Brushes.White;
            _started = new SolidColorBrush(Color.FromRgb(239, 243, 252));

            UpdateControls();
        }

        public void UpdateControls() {
            cTextId.Text = _cfg.Id + " (" + _cfg.operatingType + ")";
            cButtonOpenClose.IsEnabled = _fw.IsOpened;
            // Stop needs a driver that is running and Start needs one that is paused, so with Drv
            // null both stay disabled whatever the flags say.
            cButtonStop.IsEnabled = _cfg.Drv != null && _cfg.IsRunning;
            cButtonStart.IsEnabled = _cfg.Drv != null && _cfg.IsPaused;

            if ( _fw.IsOpened ) {
                if( _cfg.Drv == null ) {
                    cTextId.Background = _default;
                }
                else {
                    cTextId.Background = (_cfg.IsRunning) ? _started : _on;
                }
            }
            else {
                cTextId.Background = _off;
            }
        }

        public BoardCfg Cfg {
            get { return _cfg; }
        }

        public void ClickStart() {
        }

        /// <summary>
        /// ストップボタンのクリック相当
        /// </summary>
        public void ClickStop() {
            // Checking IsEnabled makes stops triggered from code obey the same gating as the
            // button; the handler ignores its null sender and args.
            if ( cButtonStop.IsEnabled ) {
                cButtonStop_Click(null, null);
            }
        }

        private void cButtonOpenClose_Click(object sender, RoutedEventArgs e) {
            _proc(this, UpdateBoardCfgControlAction.OpenClose, _cfg);
        }


        /// <summary>
        /// The start button reports Resume, not Start.
        /// </summary>
        private void cButtonStart_Click(object sender, RoutedEventArgs e) {
            _proc(this, UpdateBoardCfgControlAction.Resume, _cfg);
        }

        private void cButtonStop_Click(object sender, RoutedEventArgs e) {
            _proc(this, UpdateBoardCfgControlAction.Stop, _cfg);
        }

        private void cButtonDelete_Click(object sender, RoutedEventArgs e) {
            _proc(this, UpdateBoardCfgControlAction.Delete, _cfg);
        }

        private void cButtonPower_Click(object sender, RoutedEventArgs e) {
            _proc(this, UpdateBoardCfgControlAction.Power, _cfg);
        }

        private void cButtonSettings_Click(object sender, RoutedEventArgs e) {
            _proc(this, UpdateBoardCfgControlAction.Settings, _cfg);
        }
    }
}
