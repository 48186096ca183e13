/*
 * Temperature module: the latest reading with its unit, plus calls to subscribe to and unsubscribe
 * from data-enqueued notifications.
 */
using System;
using lorsadex.data.scope.wave;
namespace lorsadex.scope
{
    public interface IModTemperature : IModule
    {
        void    EventAddDataEnqueued    (EventHandler eventHandler);
        void    EventDelDataEnqueued(EventHandler eventHandler);
        eModality TemperatureUnit { get; }
        float   Temperature { get; }
    }
}
