/*
 * Raw data module: data-enqueued event subscription, committing settings to the device, and a
 * stream-speed test.
 */
using lorsadex.data.scope.wave;
using System;

namespace lorsadex.scope
{
    public interface IModRaw : IModule
    {
        void EventAddDataEnqueued(EventHandler eventHandler);
        void EventDelDataEnqueued(EventHandler eventHandler);

        void CommitToDevice();
        int TestDevStreamSpeed();
    }
}
