/*
 * Tests G_Common through a subclass that gives it two zeroed GenericDriver structs in unmanaged
 * memory, one per side, and points amp at the right one. xUnit builds a new test class instance,
 * and so a new pair of drivers, for each test. Each test drives the public G_Common calls and then
 * reads the raw struct fields through the Left and Right pointers to see which side a call
 * touched. Disposal frees both blocks exactly once, whether a test disposes the fitting itself or
 * leaves it to the class's Dispose.
 */
using System;
using System.Runtime.InteropServices;
using GenericCommon;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Part 002: the caller's subclass of G_Common, a driver a side in unmanaged memory and amp
    /// on the right one.
    /// </summary>
    public unsafe class GenericCommonTests : IDisposable
    {
        private const short ERR_NO_DEVICE = 1;
        private const short ERR_CLOSED = 2;
        private const short AMP_TYPE_NONE = 0;
        private const short AMP_TYPE_SIMULATED = 1;

        /// <summary>
        /// Reaches G_Common's protected driver pointers so the tests can set them up and read them
        /// directly.
        /// </summary>
        private class Fitting : G_Common
        {
            /// <summary>
            /// Holds the disposing flag of the last Dispose(bool) call, so a test can tell a
            /// Dispose() call from any other path.
            /// </summary>
            public bool DisposedByClient;

            public Fitting()
            {
                // AllocHGlobal does not clear the memory it returns, so each block gets a default
                // struct written into it before any call reads it.
                m_left = (GenericDriver*)Marshal.AllocHGlobal(sizeof(GenericDriver));
                m_right = (GenericDriver*)Marshal.AllocHGlobal(sizeof(GenericDriver));
                *m_left = new GenericDriver();
                *m_right = new GenericDriver();
                // The status, error and debug queue checks below all read the right-hand struct,
                // so amp must point at m_right and not at m_left.
                amp = m_right;
            }

            public GenericDriver* Left { get { return m_left; } }
            public GenericDriver* Right { get { return m_right; } }

            /// <summary>
            /// Frees both blocks and nulls every pointer, so the class's Dispose can detect a
            /// fitting that a test has already disposed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                DisposedByClient = disposing;
                Marshal.FreeHGlobal((IntPtr)m_left);
                Marshal.FreeHGlobal((IntPtr)m_right);
                m_left = m_right = amp = null;
            }
        }

        private readonly Fitting m_Fitting = new Fitting();

        public void Dispose()
        {
            // A null Right means the fitting was disposed during the test, and freeing the blocks
            // a second time would release memory twice.
            if (m_Fitting.Right != null)
                m_Fitting.Dispose();
        }

        [Fact]
        public void InterfaceType_IsSetOnBothSidesAndReadBack()
        {
            // The int and enum overloads both store the value in the left struct, and
            // GetInterfaceType reads it back from there.
            Assert.Equal(0, m_Fitting.SetInterfaceType(2));
            Assert.Equal(2, m_Fitting.Left->InterfaceType);
            Assert.Equal((G_Enums.interface_type)2, m_Fitting.GetInterfaceType());

            Assert.Equal(0, m_Fitting.SetInterfaceType((G_Enums.interface_type)5));
            Assert.Equal(5, m_Fitting.Left->InterfaceType);
            Assert.Equal((G_Enums.interface_type)5, m_Fitting.GetInterfaceType());
        }

        [Fact]
        public void SetInterfaceType_ReturnsTheRightSidesStatus_InBothForms()
        {
            // Closing only the left driver leaves the returned status at 0, which shows the return
            // value comes from the right side.
            Module1.Close(m_Fitting.Left);
            Assert.Equal(0, m_Fitting.SetInterfaceType(3));
            Assert.Equal(0, m_Fitting.SetInterfaceType((G_Enums.interface_type)3));

            Module1.Close(m_Fitting.Right);
            Assert.Equal(ERR_CLOSED, m_Fitting.SetInterfaceType(4));
            Assert.Equal(ERR_CLOSED, m_Fitting.SetInterfaceType((G_Enums.interface_type)4));
        }

        [Fact]
        public void Simulation_GivesASimulatedAmplifierOnProgramOne()
        {
            // Before simulation is set up, the amp type reads 0.
            Assert.Equal(0, m_Fitting.GetAmpTypeObject());

            Assert.Equal(0, m_Fitting.initializeSimulationVariables());

            // Simulation sets the type to 1, program 1 and channel 0, while the detected type
            // further down stays none.
            Assert.Equal(AMP_TYPE_SIMULATED, m_Fitting.GetAmpTypeObject());
            Assert.Equal(1, m_Fitting.GetActiveProgram());
            Assert.Equal(0, m_Fitting.GetRLChannel());
        }

        [Fact]
        public void AmpTypeDetected_IsNone_WithNoDeviceAttached()
        {
            m_Fitting.initializeSimulationVariables();

            Assert.Equal(AMP_TYPE_NONE, m_Fitting.GetAmpTypeDetected());
        }

        [Fact]
        public void PlatformId_IsReadBack()
        {
            Assert.Equal(0, m_Fitting.SetPlatformId(7));
            Assert.Equal(7, m_Fitting.GetPlatformId());
        }

        [Fact]
        public void Errors_StayQueuedUntilCleared_OrAreClearedByTheGetWhenSetSo()
        {
            // With no device, calibration fails with ERR_NO_DEVICE and leaves that code queued, so
            // reading it twice returns it both times.
            Assert.Equal(ERR_NO_DEVICE, m_Fitting.EminitecCalibrateTiming());
            Assert.Equal(ERR_NO_DEVICE, m_Fitting.GetLastInterfaceError());
            Assert.Equal(ERR_NO_DEVICE, m_Fitting.GetLastInterfaceError());
            m_Fitting.ClearErrorQueue();
            Assert.Equal(0, m_Fitting.GetLastInterfaceError());

            // With this flag set, a single read returns the error and also clears it, so the
            // second read returns 0.
            m_Fitting.SetErrorQueueClearBehavior(true);
            m_Fitting.EminitecCalibrateTiming();
            Assert.Equal(ERR_NO_DEVICE, m_Fitting.GetLastInterfaceError());
            Assert.Equal(0, m_Fitting.GetLastInterfaceError());

            m_Fitting.SetDebugMessageQueueClearBehavior(true);
            Assert.True(m_Fitting.Right->ClearDebugQueueOnEveryGet);
            // The failed calls above leave debug messages in the right struct, so the count is
            // above zero before the clear.
            Assert.NotEqual(0, m_Fitting.Right->DebugMessageCount);
            m_Fitting.ClearDebugMessageQueue();
            Assert.Equal(0, m_Fitting.Right->DebugMessageCount);
        }

        [Fact]
        public void CalibrateTiming_NeedsTheSimulatedDevice()
        {
            Assert.Equal(ERR_NO_DEVICE, m_Fitting.EminitecCalibrateTiming());
            m_Fitting.initializeSimulationVariables();
            Assert.Equal(0, m_Fitting.EminitecCalibrateTiming());
        }

        [Fact]
        public void RecSaturation_IsReadBack()
        {
            Assert.Equal(0, m_Fitting.SetRecSaturation(112));
            Assert.Equal(112f, m_Fitting.GetRecSaturation());
        }

        [Fact]
        public void Close_ClosesTheDriverOnce_AndDisposeFreesItByTheClientsCall()
        {
            // The second Close and any later call return ERR_CLOSED.
            Assert.Equal(0, m_Fitting.Close());
            Assert.Equal(ERR_CLOSED, m_Fitting.Close());
            Assert.Equal(ERR_CLOSED, m_Fitting.SetRecSaturation(1));

            // The public Dispose reaches Dispose(bool) with true.
            m_Fitting.Dispose();
            Assert.True(m_Fitting.DisposedByClient);
        }
    }
}
