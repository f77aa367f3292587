using System.ComponentModel;

namespace WPFToolLib.Extensions
{
    public static class EventExtensions
    {
        /// <summary>
        /// Raises PropertyChanged for propertyName when the event has handlers (an empty name means all
        /// properties).
        /// </summary>
        public static void Raise(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            if (handler != null)
            {
                handler(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
