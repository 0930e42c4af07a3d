using System;

namespace ifsModNoah
{
    /// <summary>
    /// The module's way back into the IFS host program that loads it: the host registers its
    /// answer to Noah's questions and its notification handler, and the module calls them by
    /// reflection, so a failure in the host's code arrives as TargetInvocationException.
    /// </summary>
    public static class IFSHandle
    {
        #region "Member Variables"

        private static Delegate m_CallBackHandler;
        private static Delegate m_EventHandler;

        #endregion "Member Variables"

        #region "Subroutines/Functions"

        /// <summary>
        /// Registers the host's answer: called with a question code (1 may the module disconnect,
        /// 2 may Noah switch the patient), it returns 1 to allow.
        /// </summary>
        public static void SetCallBackHandler(Delegate handler)
        {
            m_CallBackHandler = handler;
        }

        /// <summary>
        /// Registers the host's handler, called with an IFS_PVT_EVENT_HANDLER code and an action id.
        /// </summary>
        public static void SetEventHandler(Delegate handler)
        {
            m_EventHandler = handler;
        }

        public static int CallBackHandler(int code)
        {
            return (int)m_CallBackHandler.DynamicInvoke(code);
        }

        public static void EventHandler(int eventCode, int actionId)
        {
            if (m_EventHandler != null)
                m_EventHandler.DynamicInvoke(eventCode, actionId);
        }

        #endregion "Subroutines/Functions"
    }
}
