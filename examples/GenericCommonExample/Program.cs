/*
 * Sets up two drivers for G_Common and runs them through one scripted session. BinauralFitting
 * puts one zeroed GenericDriver per side in unmanaged memory, stores them in m_left and m_right,
 * and points amp at the right one. Main calls the methods in an order that shows errors before and
 * after simulation, queue clearing, each setter followed by its getter, and a second Close.
 * Leaving the using block frees both blocks.
 */
using System;
using System.Runtime.InteropServices;
using GenericCommon;

namespace GenericCommonExample
{
    /// <summary>
    /// The caller's part of G_Common: one driver a side in unmanaged memory, amp on the right one.
    /// </summary>
    internal unsafe class BinauralFitting : G_Common
    {
        public BinauralFitting()
        {
            m_left = Allocate();
            m_right = Allocate();
            // amp is a second pointer to the right driver, not an allocation of its own.
            amp = m_right;
        }

        private static GenericDriver* Allocate()
        {
            // AllocHGlobal does not zero its memory, so the next line writes a default struct over
            // it. Without that, Closed, Simulation and LastError would start with whatever bytes
            // were already there.
            GenericDriver* driver = (GenericDriver*)Marshal.AllocHGlobal(sizeof(GenericDriver));
            *driver = new GenericDriver();
            return driver;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the two allocations are freed. amp shares the right block, so freeing it as
            // well would free that block twice.
            Marshal.FreeHGlobal((IntPtr)m_left);
            Marshal.FreeHGlobal((IntPtr)m_right);
            // All three are nulled, amp included, so no pointer into freed memory is left behind.
            m_left = m_right = amp = null;
        }
    }

    internal static class Program
    {
        private static void Main()
        {
            using (BinauralFitting fitting = new BinauralFitting())
            {
                Console.WriteLine("SetInterfaceType(2): " + fitting.SetInterfaceType(2));
                // interface_type names no values, so any short goes in only through a cast.
                Console.WriteLine("SetInterfaceType((interface_type)3): " + fitting.SetInterfaceType((G_Enums.interface_type)3));
                Console.WriteLine("GetInterfaceType: " + (short)fitting.GetInterfaceType());
                // In Module1, calibration fails with code 1 while Simulation is false and succeeds
                // once InitializeSimulationVariables has set it.
                Console.WriteLine("EminitecCalibrateTiming before simulation: " + fitting.EminitecCalibrateTiming());
                Console.WriteLine("GetLastInterfaceError: " + fitting.GetLastInterfaceError());
                fitting.ClearErrorQueue();
                Console.WriteLine("GetLastInterfaceError after ClearErrorQueue: " + fitting.GetLastInterfaceError());
                // In Module1, this flag makes each GetLastInterfaceError read reset LastError to
                // 0.
                fitting.SetErrorQueueClearBehavior(true);
                fitting.SetDebugMessageQueueClearBehavior(true);
                fitting.ClearDebugMessageQueue();
                Console.WriteLine("initializeSimulationVariables: " + fitting.initializeSimulationVariables());
                Console.WriteLine("GetAmpTypeObject: " + fitting.GetAmpTypeObject());
                Console.WriteLine("GetAmpTypeDetected: " + fitting.GetAmpTypeDetected());
                Console.WriteLine("SetPlatformId(7): " + fitting.SetPlatformId(7));
                Console.WriteLine("GetPlatformId: " + fitting.GetPlatformId());
                Console.WriteLine("GetActiveProgram: " + fitting.GetActiveProgram());
                Console.WriteLine("GetRLChannel: " + fitting.GetRLChannel());
                Console.WriteLine("EminitecCalibrateTiming: " + fitting.EminitecCalibrateTiming());
                Console.WriteLine("SetRecSaturation(112): " + fitting.SetRecSaturation(112));
                Console.WriteLine("GetRecSaturation: " + fitting.GetRecSaturation());
                Console.WriteLine("Close: " + fitting.Close());
                // Module1.Close fails with code 2 on a driver that is already closed, and it
                // records that code as LastError.
                Console.WriteLine("Close again: " + fitting.Close());
                Console.WriteLine("GetLastInterfaceError: " + fitting.GetLastInterfaceError());
            }
        }
    }
}
