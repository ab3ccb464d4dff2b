namespace BrimeLor
{
    /// <summary>
    /// Creates the tabs a driver shows its data in. MainWindow implements it.
    /// </summary>
    public interface IDataVisualizer
    {
        ISensorDataReciver CreateTable(BoardBase sender, SensorDataFormat format);
        ISensorDataReciver CreatePlot(BoardBase sender, SensorDataFormat format);
        void CreateRegs(BoardCfg cfg);
        void CreateQuickRun(BoardCfg cfg);
    }
}
