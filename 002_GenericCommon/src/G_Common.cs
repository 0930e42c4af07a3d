/*
 * Exposes a native amplifier driver to COM clients through an abstract base class that holds three
 * unmanaged GenericDriver pointers and forwards each call to a static Module1 function. Nearly all
 * getters and setters act on amp; only SetInterfaceType writes to m_left and m_right, while
 * GetInterfaceType reads back from amp. The class only reads the pointers, so a derived class has
 * to point them at live drivers before any call. Results come back as the driver's short status
 * codes or values, narrowed where needed.
 */
using System;
using System.Runtime.InteropServices;

namespace GenericCommon
{
    /// <summary>
    /// AutoDual generates a dual COM interface from the public members so clients can bind early to
    /// their layout, and the Guid gives the class a fixed COM identity.
    /// </summary>
    [System.Runtime.InteropServices.Guid("8D38690A-7605-4A5C-BD38-7403A085F5DC")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(ClassInterfaceType.AutoDual)]
    public unsafe abstract class G_Common : IDisposable
    {
        protected GenericDriver* amp;
        protected GenericDriver* m_left;
        protected GenericDriver* m_right;

        public G_Common()
        {

        }

        void _initialize()
        {
        }

        /// <summary>
        /// Sets the left driver first and discards its status, then returns only the right driver's
        /// status, so the caller sees just the right driver's result.
        /// </summary>
        public short SetInterfaceType(short type_int)
        {
            Module1.SetInterfaceType(m_left, type_int);
            return Module1.SetInterfaceType(m_right, type_int);
        }

        /// <summary>
        /// Casts the enum to its short value and follows the same left-then-right path as the short
        /// overload.
        /// </summary>
        public short SetInterfaceType(G_Enums.interface_type type_int)
        {
            short newType = (short)type_int;
            Module1.SetInterfaceType(m_left, newType);
            return Module1.SetInterfaceType(m_right, newType);
        }

        public short initializeSimulationVariables()
        {
            return Module1.InitializeSimulationVariables(amp);
        }

        public G_Enums.interface_type GetInterfaceType()
        {
            // Reads from amp, not from the left/right pair that SetInterfaceType writes.
            return (G_Enums.interface_type)Module1.GetInterfaceType(amp);
        }

        public short GetAmpTypeObject()
        {
            // This explicit cast to short, and the ones in the methods below, narrow the driver
            // result; in C#'s default unchecked context any wider value would wrap.
            return (short)Module1.GetAmpTypeObject(amp);
        }

        public short GetAmpTypeDetected()
        {
            return (short)Module1.GetAmpTypeDetected(amp);
        }

        public short SetPlatformId(short platformId)
        {
            return Module1.SetPlatformId(amp, platformId);
        }

        public short GetPlatformId()
        {
            return Module1.GetPlatformId(amp);
        }

        public short GetLastInterfaceError()
        {
            return Module1.GetLastInterfaceError(amp);
        }

        public short GetActiveProgram()
        {
            return (short)Module1.GetActiveProgram(amp);
        }

        public short EminitecCalibrateTiming()
        {
            return Module1.EminitecCalibrateTiming(amp);
        }

        public short GetRLChannel()
        {
            return (short)Module1.GetRLChannel(amp);
        }

        public short SetRecSaturation(int RSat)
        {
            return Module1.SetRecSaturation(amp, RSat);
        }

        public float GetRecSaturation()
        {
            return Module1.GetRecSaturation(amp);
        }

        /// <summary>
        /// U1 marshals the bool as a single byte for COM callers.
        /// </summary>
        public void SetErrorQueueClearBehavior([MarshalAsAttribute(UnmanagedType.U1)] bool clearErrorQueueOnEveryGet)
        {
            Module1.SetErrorQueueClearBehavior(amp, clearErrorQueueOnEveryGet);
        }

        public void ClearErrorQueue()
        {
            Module1.ClearErrorQueue(amp);
        }

        public void ClearDebugMessageQueue()
        {
            Module1.ClearDebugMessageQueue(amp);
        }

        public void SetDebugMessageQueueClearBehavior([MarshalAsAttribute(UnmanagedType.U1)] bool clearQueueOnEveryGet)
        {
            Module1.SetDebugMessageQueueClearBehavior(amp, clearQueueOnEveryGet);
        }

        public short Close()
        {
            return Module1.Close(amp);
        }

        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
        }

        /// <summary>
        /// Disposal runs through the virtual Dispose(bool), so a derived class can release what it
        /// owns by overriding it.
        /// </summary>
        public void Dispose()
        {
            //by convention, call the worker class w/ arg = true to 
            //designate the reason for calling the Dispose method is an 
            //explicit client call
            Dispose(true);

            //prevent the finalizer from being called when the Dispose method is 
            //called using an explicit client call.
            System.GC.SuppressFinalize(this);
        }


    }
}
