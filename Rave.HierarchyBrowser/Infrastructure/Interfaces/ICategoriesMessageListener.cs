using System;
using System.Collections.Generic;
using Rave.RemoteControl.Infrastructure.Interfaces;

namespace Rave.HierarchyBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// Takes the live category values the game sends: a header naming the categories and their
    /// properties, then updates of the values.
    /// </summary>
    public interface ICategoriesMessageListener : IRemoteMessageListener
    {
        event Action HeaderReceived;
        event Action UpdateReceived;

        /// <summary>
        /// The last values by category name, then property name.
        /// </summary>
        IDictionary<string, IDictionary<string, float>> CategoryProperties { get; }
    }
}
