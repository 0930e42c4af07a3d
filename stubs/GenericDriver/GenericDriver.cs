// Stand-in for the native generic hearing-instrument driver and its device, reached by G_Common
// through Module1: no device is ever attached, and each driver keeps its own state in the
// GenericDriver struct that the caller allocates (zeroed) in unmanaged memory.
using System.Runtime.InteropServices;

namespace GenericCommon
{
    /// <summary>
    /// One driver's state.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GenericDriver
    {
        public short InterfaceType;
        public short PlatformId;
        public int AmpTypeObject;
        public int ActiveProgram;
        public int RLChannel;
        public int RecSaturation;
        public short LastError;
        public int DebugMessageCount;
        public bool ClearErrorQueueOnEveryGet;
        public bool ClearDebugQueueOnEveryGet;
        public bool Simulation;
        public bool Closed;
    }

    /// <summary>
    /// The driver's entry points; each takes the driver it works on.
    /// </summary>
    public static unsafe class Module1
    {
        #region "Constants"

        private const short OK = 0;
        private const short ERR_NO_DEVICE = 1;
        private const short ERR_CLOSED = 2;
        private const int AMP_TYPE_NONE = 0;
        private const int AMP_TYPE_SIMULATED = 1;

        #endregion "Constants"

        #region "Subroutines/Functions"

        /// <summary>
        /// Queues an error (and its debug message) and returns its code.
        /// </summary>
        private static short Fail(GenericDriver* driver, short error)
        {
            driver->LastError = error;
            driver->DebugMessageCount++;
            return error;
        }

        public static short SetInterfaceType(GenericDriver* driver, short type)
        {
            if (driver->Closed)
                return Fail(driver, ERR_CLOSED);
            driver->InterfaceType = type;
            return OK;
        }

        public static short GetInterfaceType(GenericDriver* driver)
        {
            return driver->InterfaceType;
        }

        /// <summary>
        /// Puts the driver in simulation: a simulated amplifier on program 1.
        /// </summary>
        public static short InitializeSimulationVariables(GenericDriver* driver)
        {
            if (driver->Closed)
                return Fail(driver, ERR_CLOSED);
            driver->Simulation = true;
            driver->AmpTypeObject = AMP_TYPE_SIMULATED;
            driver->ActiveProgram = 1;
            return OK;
        }

        public static int GetAmpTypeObject(GenericDriver* driver)
        {
            return driver->AmpTypeObject;
        }

        /// <summary>
        /// No device is attached, so none is detected.
        /// </summary>
        public static int GetAmpTypeDetected(GenericDriver* driver)
        {
            return AMP_TYPE_NONE;
        }

        public static short SetPlatformId(GenericDriver* driver, short platformId)
        {
            if (driver->Closed)
                return Fail(driver, ERR_CLOSED);
            driver->PlatformId = platformId;
            return OK;
        }

        public static short GetPlatformId(GenericDriver* driver)
        {
            return driver->PlatformId;
        }

        /// <summary>
        /// The last queued error, 0 when none; cleared by this read when the driver is set so.
        /// </summary>
        public static short GetLastInterfaceError(GenericDriver* driver)
        {
            short error = driver->LastError;
            if (driver->ClearErrorQueueOnEveryGet)
                driver->LastError = OK;
            return error;
        }

        public static int GetActiveProgram(GenericDriver* driver)
        {
            return driver->ActiveProgram;
        }

        /// <summary>
        /// Calibration needs a device; only a simulated one is ever there.
        /// </summary>
        public static short EminitecCalibrateTiming(GenericDriver* driver)
        {
            if (driver->Closed)
                return Fail(driver, ERR_CLOSED);
            if (!driver->Simulation)
                return Fail(driver, ERR_NO_DEVICE);
            return OK;
        }

        public static int GetRLChannel(GenericDriver* driver)
        {
            return driver->RLChannel;
        }

        public static short SetRecSaturation(GenericDriver* driver, int recSaturation)
        {
            if (driver->Closed)
                return Fail(driver, ERR_CLOSED);
            driver->RecSaturation = recSaturation;
            return OK;
        }

        public static float GetRecSaturation(GenericDriver* driver)
        {
            return driver->RecSaturation;
        }

        public static void SetErrorQueueClearBehavior(GenericDriver* driver, bool clearErrorQueueOnEveryGet)
        {
            driver->ClearErrorQueueOnEveryGet = clearErrorQueueOnEveryGet;
        }

        public static void ClearErrorQueue(GenericDriver* driver)
        {
            driver->LastError = OK;
        }

        public static void ClearDebugMessageQueue(GenericDriver* driver)
        {
            driver->DebugMessageCount = 0;
        }

        public static void SetDebugMessageQueueClearBehavior(GenericDriver* driver, bool clearQueueOnEveryGet)
        {
            driver->ClearDebugQueueOnEveryGet = clearQueueOnEveryGet;
        }

        public static short Close(GenericDriver* driver)
        {
            if (driver->Closed)
                return Fail(driver, ERR_CLOSED);
            driver->Closed = true;
            return OK;
        }

        #endregion "Subroutines/Functions"
    }
}
