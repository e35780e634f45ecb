/*
 * Monitor interface that produces a NextUpdate to wait on, sends pulses and raises exceptions.
 */
using System;

namespace Base.Core
{
    public interface IUpdateableMonitor
    {
        NextUpdate WaitFor();

        void Pulse();

        void PulseAll();

        void RaiseException(Exception e);
    }
}
