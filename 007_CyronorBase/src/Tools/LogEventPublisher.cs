using System.Diagnostics;
using Cyronor.Base.Abstractions;
using Newtonsoft.Json;

namespace Cyronor.Base.Tools
{
    /// <summary>
    /// Publishes events to the trace log, one line per event with its type and content.
    /// </summary>
    public class LogEventPublisher : IEventPublisher
    {
        public void Publish<T>(T eventObj) where T : class
        {
            Trace.WriteLine($"{typeof(T).Name}: {JsonConvert.SerializeObject(eventObj)}");
        }
    }
}
