using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace BrimeLor
{
    /// <summary>
    /// A plot tab: the last values received (F0 of each record), or for an "ascan" format every
    /// field of the latest record, drawn as a line. The vertical axis runs from 0 to the largest
    /// FSR option, stretched to the data when a value goes beyond it, or fitted to the data when
    /// there are no FSR options.
    /// </summary>
    public class PlotControl : UserControl, ISensorDataReciver
    {
        private const int DEFAULTPOINTS = 150;
        private const string ASCAN = "ascan";

        private string _name;
        private readonly int _points;
        private readonly double _fullScale;
        private bool _isScan;
        private readonly List<float> _values = new List<float>();

        private readonly Canvas _canvas = new Canvas();
        private readonly Polyline _line = new Polyline();
        private readonly TextBlock _header = new TextBlock();

        public PlotControl()
            : this(string.Empty, null, DEFAULTPOINTS)
        {
        }

        public PlotControl(string name, int[] fsrOptions, int points)
        {
            _name = name ?? string.Empty;
            _points = points > 1 ? points : DEFAULTPOINTS;
            _fullScale = (fsrOptions != null && fsrOptions.Length > 0) ? fsrOptions.Max() : 0;
            _isScan = string.Equals(_name, ASCAN, StringComparison.OrdinalIgnoreCase);

            _line.Stroke = Brushes.DarkBlue;
            _line.StrokeThickness = 1.5;
            _canvas.Background = Brushes.White;
            _canvas.ClipToBounds = true;
            _canvas.Children.Add(_line);
            _canvas.SizeChanged += Canvas_SizeChanged;

            _header.Margin = new Thickness(4);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(_header, Dock.Top);
            panel.Children.Add(_header);
            panel.Children.Add(_canvas);
            Content = panel;
            Redraw();
        }

        public void SetFormat(SensorDataFormat format)
        {
            if (_name.Length == 0)
            {
                _name = format.Name ?? string.Empty;
            }
            _isScan = string.Equals(_name, ASCAN, StringComparison.OrdinalIgnoreCase);
            Redraw();
        }

        public void Add(SensorData data)
        {
            if (data.Count == 0)
            {
                return;
            }
            if (_isScan && data.Count > 1)
            {
                // An A-scan record carries the whole scan: it replaces the previous one.
                _values.Clear();
                for (int i = 0; i < data.Count; i++)
                {
                    _values.Add(data.GetAt(i));
                }
            }
            else
            {
                _values.Add(data.F0);
                while (_values.Count > _points)
                {
                    _values.RemoveAt(0);
                }
            }
            Redraw();
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }

        private void Redraw()
        {
            double top = _fullScale;
            double bottom = 0;
            if (_values.Count > 0)
            {
                top = Math.Max(top, _values.Max());
                bottom = Math.Min(bottom, _values.Min());
            }
            if (top <= bottom)
            {
                top = bottom + 1;
            }

            PointCollection points = new PointCollection();
            double w = _canvas.ActualWidth;
            double h = _canvas.ActualHeight;
            if (w > 0 && h > 0)
            {
                // A rolling plot fills from the left over `points` places; a scan spans the width.
                int span = (_isScan ? _values.Count : _points) - 1;
                if (span < 1)
                {
                    span = 1;
                }
                for (int i = 0; i < _values.Count; i++)
                {
                    points.Add(new Point(i * w / span, h - (_values[i] - bottom) * h / (top - bottom)));
                }
            }
            _line.Points = points;

            string last = "-";
            if (_isScan)
            {
                last = _values.Count + " points";
            }
            else if (_values.Count > 0)
            {
                last = _values[_values.Count - 1].ToString();
            }
            _header.Text = string.Format("{0}   last: {1}   axis: {2} .. {3}", _name, last, bottom, top);
        }
    }
}
