namespace MiriTia.Common.Helpers
{
    /// <summary>
    /// Wraps one value sent as an event's extra data.
    /// </summary>
    public class LogValue<T>
    {
        public LogValue(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
