using System.Collections.Generic;
using System.Linq;

namespace BrimeLor.Tests
{
    /// <summary>
    /// Logger handed to Core in place of MainWindow's console: keeps the lines it is given.
    /// </summary>
    public class TestLogger : ILogger, ISimpleLogger, IAutoProcessor
    {
        readonly List<string> _lines = new List<string>();

        public void WriteLine(string text)
        {
            lock (_lines)
                _lines.Add(text);
        }

        public bool Has(string part)
        {
            lock (_lines)
                return _lines.Any(l => l != null && l.Contains(part));
        }

        public int Count(string part)
        {
            lock (_lines)
                return _lines.Count(l => l != null && l.Contains(part));
        }
    }

    /// <summary>
    /// Visualizer in place of MainWindow: each plot or table a driver asks for is a receiver
    /// that keeps its records.
    /// </summary>
    public class TestVisualizer : IDataVisualizer
    {
        public readonly Dictionary<string, Receiver> Tabs = new Dictionary<string, Receiver>();

        public ISensorDataReciver CreateTable(BoardBase sender, SensorDataFormat format)
        {
            return CreatePlot(sender, format);
        }

        public ISensorDataReciver CreatePlot(BoardBase sender, SensorDataFormat format)
        {
            var r = new Receiver();
            r.SetFormat(format);
            Tabs[sender.SensorId + " " + format.Name] = r;
            return r;
        }

        public void CreateRegs(BoardCfg cfg)
        {
        }

        public void CreateQuickRun(BoardCfg cfg)
        {
        }
    }

    public class Receiver : ISensorDataReciver
    {
        public SensorDataFormat Format;
        public readonly List<SensorData> Records = new List<SensorData>();

        public void SetFormat(SensorDataFormat format)
        {
            Format = format;
        }

        public void Add(SensorData data)
        {
            Records.Add(data);
        }
    }
}
