/*
 * This is the contract each command worker implements. workerTask runs the exchange through
 * command, progressCallback receives progress data, and completedCallback receives the result or
 * the error.
 */
using System;

namespace BINProtocol
{
    interface WorkerInterface
    {
        Object workerTask(Func<byte[],int,int> command, Action<Object> progress);
        
        void progressCallback(object data);

        void completedCallback(bool exception, object data);
    }
}
