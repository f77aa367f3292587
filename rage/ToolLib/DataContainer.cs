namespace rage.ToolLib
{
    /// <summary>
    /// Wraps any object for drag and drop (data format "rage.ToolLib.DataContainer").
    /// </summary>
    public class DataContainer
    {
        public DataContainer(object data)
        {
            Data = data;
        }

        public object Data { get; private set; }
    }
}
