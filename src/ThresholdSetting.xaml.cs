/*
 * Dialog for editing six threshold pairs of one sensor, each a range index and an amplitude, kept
 * in a 12-entry array in the order index, amplitude. Each distance box shows the index times the
 * step size. Leaving a distance box, or loading a file, turns the distance back into an index
 * label by integer division. Done copies the labels and amplitudes into ThresholSelected and
 * writes distances and amplitudes to a per-sensor file, which Load reads back. setFrequency must
 * run before setThreshhold or any conversion, because it sets the step size they use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;

namespace BrimeLor
{
    /// <summary>
    /// Interaction logic for ThresholdSetting.xaml
    /// </summary>
    public partial class ThresholdSetting : Window
    {
        /// <summary>
        /// Editable distance boxes; the matching labels in calculatedRange hold the derived range
        /// index.
        /// </summary>
        TextBox[] RangeIndex;
        TextBox[] Amplitude;
        Label[] calculatedRange;
        int _range;
        int _iqSize;
        int _frequency;
        int _stepsize;
        int _sensorNumber;
        bool _isSTR;
        /// <summary>
        /// Holds the caller's array, and Done updates it in place, so the caller sees the new
        /// values through its own reference.
        /// </summary>
        public UInt16[] ThresholSelected { get; set; }
        public ThresholdSetting()
        {
            InitializeComponent();
            RangeIndex = new TextBox[] { txtRangeIndex0, txtRangeIndex1, txtRangeIndex2, txtRangeIndex3, txtRangeIndex4, txtRangeIndex5 };
            Amplitude = new TextBox[] { txtThreshold0, txtThreshold1, txtThreshold2, txtThreshold3, txtThreshold4, txtThreshold5 };
            calculatedRange = new Label[] { lblRange0, lblRange1, lblRange2, lblRange3, lblRange4, lblRange5 };
        }
        /// <summary>
        /// Needs at least 12 entries; pair i sits at 2i and 2i+1. With step 34, index 3 shows as
        /// distance 102.
        /// </summary>
        public void setThreshhold(UInt16[] thresh){
            ThresholSelected = thresh;
            for (int i = 0; i < 6; i++)
            {
                calculatedRange[i].Content = (thresh[i * 2]).ToString();
                Amplitude[i].Text = thresh[i * 2 + 1].ToString();
                RangeIndex[i].Text = (_stepsize * thresh[i * 2]).ToString();
            }
        }
        public void setFSR(int FullRange)
        {
            _range = FullRange;
        }
        public void setIqSize(int iqSize)
        {
            _iqSize = iqSize;
        }
        public void setSensorId(int sensorNumber)
        {
            _sensorNumber = sensorNumber;
        }
        /// <summary>
        /// STR mode leaves only the second amplitude box, txtThreshold1, editable.
        /// </summary>
        public void isSTR(bool STR)
        {
            _isSTR = STR;
            if (_isSTR)
            {
                lblSTrModeMessage.Content = "In STR mode only one Amplitude is needed";
                txtRangeIndex0.IsEnabled = false;
                txtRangeIndex1.IsEnabled = false;
                txtRangeIndex2.IsEnabled = false;
                txtRangeIndex3.IsEnabled = false;
                txtRangeIndex4.IsEnabled = false;
                txtRangeIndex5.IsEnabled = false;
                txtThreshold0.IsEnabled = false;
                txtThreshold2.IsEnabled = false;
                txtThreshold3.IsEnabled = false;
                txtThreshold4.IsEnabled = false;
                txtThreshold5.IsEnabled = false;
            }
            else
            {
                lblSTrModeMessage.Content = "";
                txtRangeIndex0.IsEnabled = true;
                txtRangeIndex1.IsEnabled = true;
                txtRangeIndex2.IsEnabled = true;
                txtRangeIndex3.IsEnabled = true;
                txtRangeIndex4.IsEnabled = true;
                txtRangeIndex5.IsEnabled = true;
                txtThreshold0.IsEnabled = true;
                txtThreshold2.IsEnabled = true;
                txtThreshold3.IsEnabled = true;
                txtThreshold4.IsEnabled = true;
                txtThreshold5.IsEnabled = true;
            }
        }
        public void setFrequency(int frequency)
        {
            _frequency = frequency;
            // Step size is 343 * 4000 / frequency, truncated: 40000 gives 34.3, so 34. Any
            // frequency above 1372000 gives 0, and the later integer divisions by it throw.
            _stepsize = (int)(343.0 * (4000.0 / frequency));
        }
        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            // The file is Sensor_<n>_thresholds.txt in the executable's folder, one
            // "distance-amplitude" line per pair, and it is overwritten each time.
            string fileAndDir = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.ToString() + @"\Sensor_" + _sensorNumber + "_thresholds.txt";
            using (StreamWriter sw = new StreamWriter(fileAndDir,false))
            {
                for (int i = 0; i < 6;i++ )
                {
                    // The index comes from the label, which changes when a range box loses focus
                    // and on Load. Text that isn't a number or is outside 0–65535 makes
                    // Convert.ToUInt16 throw; the file is closed all the same.
                    ThresholSelected[i * 2] = Convert.ToUInt16(calculatedRange[i].Content);
                    ThresholSelected[i * 2 + 1] = Convert.ToUInt16(Amplitude[i].Text);
                    sw.WriteLine(RangeIndex[i].Text + "-" + Amplitude[i].Text);
                }
            }
            this.Close();
        }
        private void BtnLoad_Click(object sender, RoutedEventArgs e)
        {
            string fileAndDir = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.ToString() + @"\Sensor_" + _sensorNumber + "_thresholds.txt";
            StreamReader rw = null;
            try
            {
                // Any failure to open, not only a missing file, is reported as no saved file.
                rw = new StreamReader(fileAndDir);
            }
            catch
            {
                MessageBox.Show("No Threshold File saved");
                return;
            }
            string sLine = "";
            int iLine = 0;
            // Loading fills the text boxes and, as leaving a range box does, the index labels.
            // ThresholSelected changes on Done.
            while ((sLine = rw.ReadLine()) != null)
            {
                // Each line splits on '-': with step 34, "102-500" gives distance 102, index 102 /
                // 34 = 3 and amplitude 500.
                string[] lineParts = sLine.Split('-');
                RangeIndex[iLine].Text = lineParts[0];
                int value;
                if (int.TryParse(lineParts[0], out value))
                    calculatedRange[iLine].Content = (value / (_stepsize)).ToString();
                Amplitude[iLine].Text = lineParts[1];
                iLine++;
            }
            rw.Close();
        }

        /// <summary>
        /// Each Leave handler turns its distance box into an index by integer division with the
        /// step size: 100 with step 34 gives 2. Text that isn't a number leaves the label
        /// unchanged.
        /// </summary>
        private void txtRangeIndex0_Leave(object sender, EventArgs e)
        {
            int value;
            if(int.TryParse(txtRangeIndex0.Text,out value))
                calculatedRange[0].Content = (value / (_stepsize)).ToString(); 
        }

        private void txtRangeIndex1_Leave(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(txtRangeIndex1.Text, out value))
                calculatedRange[1].Content = (value / (_stepsize)).ToString(); 
        }

        private void txtRangeIndex2_Leave(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(txtRangeIndex2.Text, out value))
                calculatedRange[2].Content = (value / (_stepsize)).ToString(); 
        }

        private void txtRangeIndex3_Leave(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(txtRangeIndex3.Text, out value))
                calculatedRange[3].Content = (value / (_stepsize)).ToString(); 
        }

        private void txtRangeIndex4_Leave(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(txtRangeIndex4.Text, out value))
                calculatedRange[4].Content = (value / (_stepsize)).ToString(); 
        }

        private void txtRangeIndex5_Leave(object sender, EventArgs e)
        {
            int value;
            if (int.TryParse(txtRangeIndex5.Text, out value))
                calculatedRange[5].Content = (value / (_stepsize)).ToString(); 
        }
    }
}
