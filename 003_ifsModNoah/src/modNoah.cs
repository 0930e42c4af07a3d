/*
 * Bridges a native fitting program and the Noah ModuleAPI through static int-returning functions
 * that all work on one shared modNoah instance held in mod. initialize must come first, then
 * exp_connect, which picks the connect call by Noah version, hooks Noah notifications and reads
 * the blob size limits; callbacks and notifications from Noah are passed on to IFSHandle. Writing
 * takes product names and UTF-8 blobs stored in fields, then adds selection and fitting actions
 * that share one ActionGroup timestamp; reading finds such a group and fills buffers for the
 * getFitting functions. Failures return MsgAndCodes values or -1 and leave text in lastError for
 * getLastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Himsa.Noah.Modules;
using Action = Himsa.Noah.Modules.Action;

namespace ifsModNoah
{
	/// <summary>
	/// Connect and ConnectOld pass this instance to Noah as the callback handler, so Noah calls
	/// AcceptToDisconnect and CanSwitchPatient on the object held in mod; the static functions
	/// below are the entry points for the native side.
	/// </summary>
	public class modNoah : Himsa.Noah.Modules.ICallbackHandler
	{
        /// <summary>
        /// The one instance every static function reads; it is null until initialize and again
        /// after terminate, and while it is null each function that checks it returns
        /// NOT_INITIALIZED instead of touching Noah.
        /// </summary>
        private static modNoah mod;

        /// <summary>
        /// Built by initialize as (manfID &lt;&lt; 16) + moduleID, for example manfID 3 and
        /// moduleID 7 give 3 * 65536 + 7 = 196615; it is the ID passed to the Noah connect calls
        /// and the value CheckPatientDataFromLaunch matches against each action's ModuleId.
        /// </summary>
        public int FittingModuleID;   // will be a combination of Manuf. code and
                                      // Fitting module code

        private bool SwitchPatientDisconnect; // will be determined at Connect

        private ModuleAPI _moduleAPI;
        /// <summary>
        /// Created lazily on first read, so code that runs before a connect, such as check or
        /// getPatientName, still gets an instance; DisconnectFromNoah sets it to null so the next
        /// read builds a fresh ModuleAPI.
        /// </summary>
        private ModuleAPI moduleAPI
        {
            get
            {
                if (_moduleAPI == null)
                    _moduleAPI = new ModuleAPI();

                return _moduleAPI;
            }
            set { _moduleAPI = value; }
        }

        /// <summary>
        /// Filled from Noah by GetNoahProperties after a connect and 0 before it; the
        /// set...PublicBlob and set...PrivateData functions compare their UTF-8 byte counts against
        /// MAX_BigBLOB, so a non-empty blob set before connecting reports the BIG_ code.
        /// </summary>
        public int MAX_BigBLOB;
        public int MAX_SmallBLOB;
        /// <summary>
        /// Holds only the latest failure message; each new failure overwrites it, and getLastError
        /// hands it out and empties it.
        /// </summary>
        public string lastError;

        /// <summary>
        /// Description texts for the selection (Product...) and fitting (Model...) actions, built
        /// by setLeftProductNames and setRightProductNames and read by the write functions.
        /// </summary>
        public string ProductNameL;
        public string ModelNameL;
        public string ProductNameR;
        public string ModelNameR;

        /// <summary>
        /// UTF-8 bytes of the strings passed in by the set...PublicBlob and set...PrivateData
        /// functions; selection blobs go out as public data and fitting data as private data when a
        /// write function adds the actions.
        /// </summary>
        private byte[] Selection_LEFT_PublicBlob;
        private byte[] Selection_RIGHT_PublicBlob;
        private byte[] Fitting_LEFT_PrivateDATA;
        private byte[] Fitting_RIGHT_PrivateDATA;
        /// <summary>
        /// Private data of the left and right fitting actions found by GetActionDataFromLaunch or
        /// CheckPatientDataFromLaunch; both reset them to null before searching, and
        /// getFittingLeftPrivateData and getFittingRightPrivateData read them.
        /// </summary>
        private byte[] Retrieved_LEFT_Data;
        private byte[] Retrieved_RIGHT_Data;

        private bool _bConnectedToNoah;
        /// <summary>
        /// Set true only once a connect call has gone through and false again by
        /// DisconnectFromNoah; the audiogram, name, write and launch-data functions refuse with
        /// NOT_CONNECTED while it is false.
        /// </summary>
        private bool ConnectedToNoah { set { _bConnectedToNoah = value; } get { return _bConnectedToNoah; } }

        // return IfsModuleID he created by module API
        public int GetIfsModuleID()
        {
            return this.FittingModuleID;
        }

        /// <summary>
        /// Asks the native side through IFSHandle.CallBackHandler with code 1; only a return of
        /// exactly 1 lets Noah disconnect, so 0, any other value or an exception refuses it.
        /// </summary>
        public bool AcceptToDisconnect()
        {
            bool result = false;
            int iRet = 0;
            try
            {
                iRet = IFSHandle.CallBackHandler(1); // _CHECK_SHUTDOWN
                if (1 == iRet)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                lastError = e.Message;
                result = false; //then Cancel disconnect request
            }
            return result;
        }


        // -- NEW 2011.SEP.16 --
        // ModuleAPI.Connect Callback
        // synchronously allow module to veto the action
        public bool CanSwitchPatient()
        {
            // Same exchange as AcceptToDisconnect but with code 2: only a return of exactly 1 lets
            // Noah switch patient.
            bool result = false;
            int iRet = 0;
            try
            {
                iRet = IFSHandle.CallBackHandler(2); // _CHECK_SWITCH_PATIENT
                if (1 == iRet)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                lastError = e.Message;
                result = false; //then Cancel switch patient request
            }
            return result;
        }

        /// <summary>
        /// Accepts only Noah clients with file major version 4: minor below 4 uses ConnectOld,
        /// anything from 4.4 up uses Connect, so 4.3 goes to ConnectOld, 4.6 to Connect and 5.0
        /// returns NOAH_VERSION without connecting. Returns 0 when the connected flag ends up set.
        /// </summary>
        public int Connec2Noah4()
        {
            int iResult = 0;

            try
            {
                // Called statically, before any connect, because the client version decides which
                // connect call is used.
                NoahProperties np = ModuleAPI.GetNoahProperties();
                NoahProperties.NoahVersion nv = np.ClientVersion;
                if (4 == nv.FileMajorPart)
                {
                    if (nv.FileMinorPart < 4)
                    {
                        // ok !! it is NOAH 4.3.x or 4.2.x 
                        // old connect method for old API !!!
                        ConnectOld(this.FittingModuleID);
                    }
                    else
                    {
                        this.Connect(this.FittingModuleID);
                    }

                    if (!this.ConnectedToNoah)
                        iResult = (int)MsgAndCodes.NOT_CONNECTED;
                }
                else
                {
                    iResult = (int)MsgAndCodes.NOAH_VERSION;
                }
            }
            catch (Exception e)
            {
                lastError = e.Message;
                // Connect and ConnectOld catch their own errors into lastError, and a connect that
                // failed there is returned above as NOT_CONNECTED.
                iResult = -1;
            }

            return iResult;
        }

        /// <summary>
        /// Uses the four-argument ModuleAPI.Connect with this instance as callback handler; with
        /// SwitchPatientDisconnect left at its default false, the last argument is true. Only a
        /// ConnectRes.Success result sets the flag and goes on to hook notifications and read the
        /// blob limits.
        /// </summary>
        private void Connect(int ModuleID)
        {
            try
            {
                // ok !! it is NOAH 4.4.x 
                ConnectRes conRes = moduleAPI.Connect(ModuleID, this, false, !this.SwitchPatientDisconnect);
                // success
                if (ConnectRes.Success == conRes)
                {
                    this.ConnectedToNoah = true;      // set connected
                }
                else
                {
                    // Any other result is stored in lastError by its enum name, and the method
                    // returns before subscribing, so a refused connect leaves no handler attached
                    // and the blob limits unchanged.
                    lastError = "Noah refused the connection: " + conRes;
                    return;
                }

                // From here on Noah notifications are routed to IFSNoahEventHandler.
                moduleAPI.EventPublisher.Notify += new EventHandler(IFSNoahEventHandler);
                this.CanEnableDisablePatientData();

                // 2009.MAR.25
                // always retrieve NOAH max blob size
                this.GetNoahProperties();
            }
            catch (Exception e)
            {
                lastError = e.Message;
            }
        }

        /// <summary>
        /// The two-argument Connect gives no result to inspect, so the flag is set whenever the
        /// call returns; a refusal only shows up as an exception, which leaves the flag false with
        /// the message in lastError.
        /// </summary>
        private void ConnectOld(int ModuleID)
        {
            try
            {
                // ok !! it is NOAH 4.3.x or 4.2.x 
                moduleAPI.Connect(ModuleID, this);
                this.ConnectedToNoah = true;      // set connected

                moduleAPI.EventPublisher.Notify += new EventHandler(IFSNoahEventHandler);
                this.CanEnableDisablePatientData();

                // 2009.MAR.25
                // always retrieve NOAH max blob size
                this.GetNoahProperties();
            }
            catch (Exception e)
            {
                lastError = e.Message;
            }
        }

        private void CanEnableDisablePatientData()
        {
            NoahProperties NP = ModuleAPI.GetNoahProperties();
            Boolean? CanSetPatient = NP.ModulesCanSetPatient;
        }

        /// <summary>
        /// Translates Noah notifications into IFS_PVT_EVENT_HANDLER codes for
        /// IFSHandle.EventHandler; only Actions and Sessions pass args.ActionId, the others pass 0.
        /// Arguments that are not NotifyEventArgs, as well as ListClosed, AskClose and any unlisted
        /// type, are ignored.
        /// </summary>
        void IFSNoahEventHandler(object sender, EventArgs e)
        {
            NotifyEventArgs args = e as NotifyEventArgs;
            if (args == null)
                return;

            try
            {
                switch (args.Notification)
                {
                    case NotificationType.Actions:       // removed|changed actions 
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_ACTIONS, args.ActionId);
                        break;
                    case NotificationType.Sessions:      // removed sessions
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_SESSIONS, args.ActionId);
                        break;
                    case NotificationType.NotifyClose:   // Close request (NoNotifyCloseRequest = false !!!)
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_NOTIFYCLOSE, 0);
                        break;
                    // -- NEW 2011.SEP.16 --
                    case NotificationType.Launch:
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_LAUNCH, 0);
                        break;
                    case NotificationType.Lost:
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_LOST, 0);
                        break;
                    case NotificationType.NewPatient:
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_NEWPATIENT, 0);
                        break;
                    case NotificationType.Patient:
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_PATIENT, 0);
                        break;
                    case NotificationType.Patients:
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_PATIENTS, 0);
                        break;
                    case NotificationType.SettingsChanged:
                        IFSHandle.EventHandler((int)IFS_PVT_EVENT_HANDLER.NOTIFICATION_SETTINGSCHANGED, 0);
                        break;
                    // - Unsupported notification ! - 
                    //   both, for module registered with NoNotifyCloseRequest == true
                    //   and old NOAH 4.3.0 Device 
                    case NotificationType.ListClosed:   // WM_NOTIFY_CLOSEREQUEST
                        break;
                    case NotificationType.AskClose:    // List Closed, NOAH asks this module, no, don't close.
                        break;
                    default: break;
                }
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                // Only TargetInvocationException is caught here and its inner message written to
                // the console; any other exception from IFSHandle leaves this handler uncaught.
                Console.WriteLine("EVENT_HANDLER throw an exception: " + ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Thin wrapper used by exp_Disconnect.
        /// </summary>
        private void Disconnect()
        {
            DisconnectFromNoah();
        }

        /// <summary>
        /// Does nothing unless connected. The flag is cleared and moduleAPI dropped only after
        /// ModuleAPI.Disconnect returns, so if that call throws the flag stays true, the same
        /// instance is kept and the message lands in lastError.
        /// </summary>
        private void DisconnectFromNoah()
        {
            try
            {
                if (this.ConnectedToNoah)
                {
                    this.moduleAPI.Disconnect();
                    this.ConnectedToNoah = false;
                    this.moduleAPI = null;
                }
            }
            catch (Exception e)
            {
                lastError = e.Message;
            }
        }

        private void OnDllUnLoad()
        {
            DisconnectFromNoah();
        }

        // 2009.MAR.25
        private void GetNoahProperties()
        {
            try
            {
                // Runs after each successful connect so the limits match the connected Noah; a
                // failure keeps the previous values, 0 on a first connect, and only sets
                // lastError.
                NoahProperties NP = ModuleAPI.GetNoahProperties();
                MAX_BigBLOB = (int)NP.MaxBigBlobSize;
                MAX_SmallBLOB = (int)NP.MaxSmallBlobSize;
            }
            catch (Exception e)
            {
                lastError = e.Message;
            }
        }

        //-----------NEW EXP FUNC.-------------------

        // well known function
        public static int initialize(int manfID, int moduleID)
        {
            // Only the first call creates the instance; later calls return 0 and keep the existing
            // FittingModuleID even when given other IDs, until terminate clears mod. lastError
            // starts empty so getLastError returns an empty string when nothing has failed.
            int iRet = 0;
            try
            {
                if (mod == null)
                {
                    mod = new modNoah();
                    mod.FittingModuleID = (manfID << 16) + moduleID;
                    mod.lastError = "";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exp func. Initialize throw an exception: " + e.Message);
                iRet = -1;
            }

            return iRet;
        }

        // new ver 1.5.0
        // well known function
        public static int terminate()
        {
            // Drops the shared instance and forces a collection but does not disconnect from Noah
            // itself, so exp_Disconnect belongs before it; afterwards every checked function
            // returns NOT_INITIALIZED until initialize runs again.
            int iret = 0;
            try
            {
                mod = null;
                GC.Collect();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exp func. Terminate throw an exception: " + e.Message);
                iret = -1;
            }

            return iret;
        }

        // new Ver 1.5.0
        // well known function
        public static int getLastError(ref string error)
        {
            // Read-and-clear: the message is returned once, and a second call without a new
            // failure yields an empty string. When mod is null the ref argument is left untouched.
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            error = "";
            int iRet = 0;

            try
            {
                error = mod.lastError;
                mod.lastError = "";
            }
            catch (Exception e)
            {
                Console.WriteLine("Exp func. GetLastError throw an exception: " + e.Message);
                iRet = -1;
            }

            return iRet;
        }

        // well known function
        public static int exp_connect()
        {
            // Connect and ConnectOld catch most errors themselves; this catch only covers what
            // escapes Connec2Noah4, returning -1.
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iRet = 0;

            try
            {
                iRet = mod.Connec2Noah4();
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iRet = -1;
            }

            return iRet;
        }

        // Added 10/13/2009
        // well known function
        public static int check()
        {
            // Asks the ModuleAPI whether Noah still responds, without checking the connected flag;
            // 0 means alive and NOAH_NOT_RESPONSE means not.
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iRet = 0;

            try
            {
                if (!mod.moduleAPI.IsNoahAlive()) iRet = (int)MsgAndCodes.NOAH_NOT_RESPONSE;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iRet = -1;
            }

            return iRet;
        }

        // well known function
        public static int exp_Disconnect()
        {
            // Returns 0 even when not connected or when ModuleAPI.Disconnect fails, because
            // DisconnectFromNoah catches its own errors; the outcome then shows only in lastError.
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iRet = 0;
            try
            {
                mod.Disconnect();
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iRet = -1;
            }

            return iRet;
        }

        // well known function
        public static int getLaunchInfo()
        {
            // Maps the launch info to a code: a launch action gives LAUNCH_READ_WRITE, an action
            // group together with Print true gives LAUNCH_PRINT, and that second test runs last so
            // it wins when both hold; neither gives 0.
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iRet = 0;

            try
            {
                LaunchInfo li = mod.moduleAPI.GetLaunchInfo();

                if (li.Action != null) iRet = (int)MsgAndCodes.LAUNCH_READ_WRITE; 
                if (li.ActionGroup.HasValue && (true == li.Print)) iRet = (int)MsgAndCodes.LAUNCH_PRINT; 
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iRet = -1;
            }

            return iRet;
        }

        // well known function
        public static int getPatientName(ref string name)
        {
            // The patient check runs before the try, so a failure while reading CurrentPatient is
            // not caught here. The name is FirstName, one space, LastName; a null part
            // concatenates as empty, leaving the space.
            if (mod == null)
            {
                return (int)MsgAndCodes.NOT_INITIALIZED;
            }

            if (mod.moduleAPI.CurrentPatient == null) 
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            int iret = 0;

            try
            {
                name = mod.moduleAPI.CurrentPatient.FirstName + " " +
                    mod.moduleAPI.CurrentPatient.LastName;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        // well known function
        public static int getPatientGender(ref int gender)
        {
            // Passes Noah's Gender value through unchanged as an int.
            if (mod == null)
            {
                return (int)MsgAndCodes.NOT_INITIALIZED;
            }

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            int iret = 0;

            try
            {
                gender = mod.moduleAPI.CurrentPatient.Gender;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        // well known function
        public static int GetLanguageId(ref int lang)
        {
            // Returns Noah's LanguageId; unlike the patient functions it needs no current patient.
            if (mod == null)
            {
                return (int)MsgAndCodes.NOT_INITIALIZED;
            }

            int iret = 0;

            try
            {
                lang = mod.moduleAPI.LanguageId;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }


        // -- NEW 2011.SEP.16 --
        // well known function
        public static int setPatient()
        {
            // Asks Noah to set the patient with null patient info, without checking the connected
            // flag; the count returned through cbAudio is not passed on. A false result maps to
            // NOAH_SWITCH_PATIENT_CANCELED.
            if (mod == null)
            {
                return (int)MsgAndCodes.NOT_INITIALIZED;
            }

            int iret = 0;

            try
            {
                int cbAudio;        // count of SI|BEROs|OAEs into the secondary data set
                bool bRes = mod.moduleAPI.SetPatientByInfo(null, out cbAudio);

                if (true == bRes)
                    iret = 0;// success
                else
                    iret = (int)MsgAndCodes.NOAH_SWITCH_PATIENT_CANCELED;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        // well known function
        public static int GetAudiogramById(int id, ref string data)
        {
            // Looks up one action by ID across all sessions of the current patient and returns its
            // public data as text, converting when needed.
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            data = "";
            int iret = 0;

            try
            {
                Sessions sessions = mod.moduleAPI.CurrentPatient.Sessions;
                // CheckPatientDataFromLaunch sets a session filter built from selection data
                // types; resetting it first keeps that filter from hiding the wanted action.
                if (sessions.Filter != null)
                    sessions.Filter.Reset();

                // Sessions with null Actions are skipped, and FirstOrDefault yields null when no
                // action has this ID, which leads to AUDIOGRAM_NOT_FOUND. The data type code is
                // not checked, so any action with the ID is read.
                Action act = (from session in sessions
                              let actions = session.Actions
                              where (null != actions)
                              from action in actions
                              where (id == action.Id)
                              select action).FirstOrDefault();
                
                if (act != null)
                {
                    short dtformat = act.DataType.Format;

                    // Format 500 public data is decoded as UTF-8 directly. Formats 100 to 299 are
                    // converted to format 500 only when the public data is exactly 19472 or 36128
                    // bytes; any other size or format leaves data empty while still returning 0.
                    if (500 == dtformat) {
                      data = System.Text.Encoding.UTF8.GetString(act.GetPublicData(),0 ,act.GetPublicData().Length);
                    } else if (100 <= dtformat && dtformat <= 299) {
                      byte[] pData = act.GetPublicData();
                      if (19472 == pData.Length || 36128 == pData.Length) {
                        Action newAct = (Action)act.ConvertData(500);
                        data = System.Text.Encoding.UTF8.GetString(newAct.GetPublicData(), 0, newAct.GetPublicData().Length);
                      }  
                    }
                }
                else
                    iret = (int)MsgAndCodes.AUDIOGRAM_NOT_FOUND;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        // well known function
        public static int GetLatestAudiogram(ref int audID, ref string data)
        {
            // Picks the audiogram action with the latest CreateDate across all sessions and
            // returns its ID in audID and its text in data.
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            data = "";
            int iret = 0;

            try
            {
                Sessions sessions = mod.moduleAPI.CurrentPatient.Sessions;
                // Unlike GetAudiogramById, a null Sessions collection is answered with
                // NO_CURRENT_SESSION.
                if (sessions == null)
                    return (int)MsgAndCodes.NO_CURRENT_SESSION;

                if (sessions.Filter != null)
                    sessions.Filter.Reset();

                audID = 0;
                Boolean First = true;
                // Start value only; the first audiogram found replaces it.
                DateTime DT = mod.moduleAPI.CurrentSession != null ? mod.moduleAPI.CurrentSession.CreateDate : DateTime.MinValue;

                foreach (Session ses in sessions)
                {
                    foreach (Action act in ses.Actions)
                    {
                        // Only actions whose data type code is AUDIOGRAMMA count. The first one
                        // found is taken as is; later ones replace it only with a strictly later
                        // CreateDate, so of two created at the same moment the one met first
                        // stays. Audiograms with IDs 5, 9 and 7 created at 10:00, 12:00 and 11:00
                        // end with audID 9.
                        if (act.DataType.Code == (short)DataTypeCodes.AUDIOGRAMMA)
                        {
                            if (First)
                            {
                                DT = act.CreateDate;
                                audID = act.Id;
                                First = false;

                                short dtformat = act.DataType.Format;
                                // Same format handling as GetAudiogramById: format 500 decoded as
                                // UTF-8, formats 100 to 299 converted only at the two accepted
                                // sizes.
                                if (500 == dtformat) {
                                  data = System.Text.Encoding.UTF8.GetString(act.GetPublicData(), 0, act.GetPublicData().Length);
                                } else if (100 <= dtformat && dtformat <= 299) {
                                  byte[] pData = act.GetPublicData();
                                  if (19472 == pData.Length || 36128 == pData.Length) {
                                    Action newAct = (Action)act.ConvertData(500);
                                    data = System.Text.Encoding.UTF8.GetString(newAct.GetPublicData(), 0, newAct.GetPublicData().Length);
                                  }
                                }
                            }
                            else
                            {
                                if (DateTime.Compare(act.CreateDate, DT) > 0) 
                                {
                                    DT = act.CreateDate;
                                    audID = act.Id;

                                    short dtformat = act.DataType.Format;
                                    if (500 == dtformat) {
                                      data = System.Text.Encoding.UTF8.GetString(act.GetPublicData(), 0, act.GetPublicData().Length);
                                    } else if (100 <= dtformat && dtformat <= 299) {
                                      byte[] pData = act.GetPublicData();
                                      if (19472 == pData.Length || 36128 == pData.Length) {
                                        Action newAct = (Action)act.ConvertData(500);
                                        data = System.Text.Encoding.UTF8.GetString(newAct.GetPublicData(), 0, newAct.GetPublicData().Length);
                                      }
                                    }
                                }
                            }
                        }
                    }
                }

                // First still true means no audiogram was met, so audID stays 0 and data stays
                // empty.
                if (true == First)
                    iret = (int)MsgAndCodes.AUDIOGRAMS_NOT_FOUND;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Requires a connected Noah and a current patient although it only builds strings. Product
        /// is cut to 45 characters and model to 46, so both texts stay within 63 characters: 45
        /// plus 18 for " Selected for Left", and 12 for "Fitting for " plus 46 plus 5 for " Left".
        /// A null argument throws inside the try and returns -1.
        /// </summary>
        public static int setLeftProductNames(ref string product, ref string model)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            int iret = 0;

            try
            {
                string ss;
                if (product.Length > 45) ss = product.Substring(0, 45); else ss = product;
                mod.ProductNameL = ss + " " + "Selected for Left";
                if (model.Length > 46) ss = model.Substring(0, 46); else ss = model;
                mod.ModelNameL = "Fitting for " + ss + " Left";
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Same as the left version with Right texts, so the limits become 64 characters: 45 plus
        /// 19 for " Selected for Right", and 12 plus 46 plus 6 for " Right".
        /// </summary>
        public static int setRightProductNames(ref string product, ref string model)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;


            int iret = 0;

            try
            {
                string ss;
                if (product.Length > 45) ss = product.Substring(0, 45); else ss = product;
                mod.ProductNameR = ss + " " + "Selected for Right";
                if (model.Length > 46) ss = model.Substring(0, 46); else ss = model;
                mod.ModelNameR = "Fitting for " + ss + " Right";
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Reads a zero-terminated byte string from the native caller through the String(sbyte*)
        /// constructor and stores it re-encoded as UTF-8. The blob is kept even when it exceeds
        /// MAX_BigBLOB; BIG_SELECTION_BLOB only informs the caller.
        /// </summary>
        public static unsafe int setSelectionLeftPublicBlob(sbyte* data)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iret = 0;

            string str;
            try
            {
                str = new string(data);
                mod.Selection_LEFT_PublicBlob = System.Text.Encoding.UTF8.GetBytes(str);
                if (mod.Selection_LEFT_PublicBlob.Length > mod.MAX_BigBLOB)
                    iret = (int)MsgAndCodes.BIG_SELECTION_BLOB;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }
            finally
            {
                str = null;
            }
            return iret;
        }

        /// <summary>
        /// Right-side twin of setSelectionLeftPublicBlob, with the same size check and return
        /// codes.
        /// </summary>
        public static unsafe int setSelectionRightPublicBlob(sbyte* data)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iret = 0;

            string str;
            try
            {
                str = new string(data);
                mod.Selection_RIGHT_PublicBlob = System.Text.Encoding.UTF8.GetBytes(str);
                if (mod.Selection_RIGHT_PublicBlob.Length > mod.MAX_BigBLOB)
                    iret = (int)MsgAndCodes.BIG_SELECTION_BLOB;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }
            finally
            {
                str = null;
            }
            return iret;
        }

        /// <summary>
        /// Same pattern for the left fitting data, which writeLeftData and writeBothData attach as
        /// private data; an oversize result is reported as BIG_FITTING_DATA.
        /// </summary>
        public static unsafe int setFittingLeftPrivateData(sbyte* data)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iret = 0;

            string str;
            try
            {
                str = new string(data);
                mod.Fitting_LEFT_PrivateDATA = System.Text.Encoding.UTF8.GetBytes(str);
                if (mod.Fitting_LEFT_PrivateDATA.Length > mod.MAX_BigBLOB)
                    iret = (int)MsgAndCodes.BIG_FITTING_DATA;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }
            finally
            {
                str = null;
            }
            return iret;
        }

        /// <summary>
        /// Right-side twin of setFittingLeftPrivateData.
        /// </summary>
        public static unsafe int setFittingRightPrivateData(sbyte* data)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            int iret = 0;

            string str;
            try
            {
                str = new string(data);
                mod.Fitting_RIGHT_PrivateDATA = System.Text.Encoding.UTF8.GetBytes(str);
                if (mod.Fitting_RIGHT_PrivateDATA.Length > mod.MAX_BigBLOB)
                    iret = (int)MsgAndCodes.BIG_FITTING_DATA;
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }
            finally
            {
                str = null;
            }
            return iret;
        }

        /// <summary>
        /// Adds two linked format 500 actions to the current session: the left selection with
        /// public data, then the left fitting with private data. Both take the same DateTime.Now as
        /// ActionGroup, which is how the retrieval functions later find them as one group, and the
        /// fitting references the selection's ID. Product names and blobs must be set beforehand.
        /// </summary>
        public static int writeLeftData(int refAud)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            if (mod.moduleAPI.CurrentSession == null)
                return (int)MsgAndCodes.NO_CURRENT_SESSION;

            int iret = 0;

            try
            {
                int IDsel = 0;
                DateTime DT;
                Action action;

                // Taken once so both actions carry the identical ActionGroup value.
                DT = System.DateTime.Now;

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.SELECTION_OF_LEFT_DEVICE;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ProductNameL;
                    action.SetPublicData(mod.Selection_LEFT_PublicBlob);
                    action.ActionGroup = DT;
                    // A refAud of 0 means no referenced audiogram and leaves ReferencedActions
                    // unset.
                    if (refAud != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = refAud;
                    }
                    try
                    {
                        // Only the selection is validated; a FormatException there returns BAD_XML
                        // before anything is added, while any other exception falls to the outer
                        // catch and returns WRITE_TO_NOAH.
                        action.ValidateData();
                        IDsel = mod.moduleAPI.CurrentSession.Actions.Add(action); // action.Id
                    }
                    catch (System.FormatException e)
                    {
                        mod.lastError = "Format 500 XML not validated.";
                        return (int)MsgAndCodes.BAD_XML;
                    }
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.FITTING_LEFT_DATA;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ModelNameL;
                    action.SetPrivateData(mod.Fitting_LEFT_PrivateDATA);
                    action.ActionGroup = DT;
                    // IDsel stays 0 only if Add returned 0, and then the fitting is added without
                    // a reference.
                    if (IDsel != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = IDsel;
                    }
                    mod.moduleAPI.CurrentSession.Actions.Add(action);
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    // Removing the selection on failure keeps the session from holding a selection
                    // without its fitting.
                    if (IDsel != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDsel);

                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = (int)MsgAndCodes.WRITE_TO_NOAH;
            }

            return iret;
        }

        /// <summary>
        /// Right-side twin of writeLeftData, with the same order, shared ActionGroup, validation
        /// and rollback.
        /// </summary>
        public static int writeRightData(int refAud)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;


            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            if (mod.moduleAPI.CurrentSession == null)
                return (int)MsgAndCodes.NO_CURRENT_SESSION;

            int iret = 0;

            try
            {
                int IDsel = 0;
                DateTime DT;
                Action action;

                DT = System.DateTime.Now;

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.SELECTION_OF_RIGHT_DEVICE;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ProductNameR;
                    action.SetPublicData(mod.Selection_RIGHT_PublicBlob);
                    action.ActionGroup = DT;
                    if (refAud != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = refAud;
                    }
                    try
                    {
                        action.ValidateData();
                        IDsel = mod.moduleAPI.CurrentSession.Actions.Add(action); // action.Id
                    }
                    catch (System.FormatException e)
                    {
                        mod.lastError = "Format 500 XML not validated.";
                        return (int)MsgAndCodes.BAD_XML;
                    }
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.FITTING_RIGHT_DATA;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ModelNameR;
                    action.SetPrivateData(mod.Fitting_RIGHT_PrivateDATA);
                    action.ActionGroup = DT;
                    if (IDsel != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = IDsel;
                    }
                    mod.moduleAPI.CurrentSession.Actions.Add(action);
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    if (IDsel != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDsel);

                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = (int)MsgAndCodes.WRITE_TO_NOAH;
            }

            return iret;
        }

        /// <summary>
        /// Writes four actions in one ActionGroup: left selection, right selection, left fitting,
        /// right fitting, the count of 4 the retrieval functions treat as both sides. Each fitting
        /// references its own side's selection, both selections reference refAud, and a failure at
        /// any step removes the actions already added in this call.
        /// </summary>
        public static int writeBothData(int refAud)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;


            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            if (mod.moduleAPI.CurrentSession == null)
                return (int)MsgAndCodes.NO_CURRENT_SESSION;

            int iret = 0;

            try
            {
                int IDselL = 0;
                int IDfitL = 0;
                int IDselR = 0;  
                DateTime DT;
                Action action;

                DT = System.DateTime.Now;

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.SELECTION_OF_LEFT_DEVICE;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ProductNameL;
                    action.SetPublicData(mod.Selection_LEFT_PublicBlob);
                    action.ActionGroup = DT;
                    if (refAud != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = refAud;
                    }
                    try
                    {
                        action.ValidateData();
                        IDselL = mod.moduleAPI.CurrentSession.Actions.Add(action); // action.Id
                    }
                    catch (System.FormatException e)
                    {
                        mod.lastError = "Format 500 XML not validated.";
                        return (int)MsgAndCodes.BAD_XML;
                    }
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.SELECTION_OF_RIGHT_DEVICE;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ProductNameR;
                    action.SetPublicData(mod.Selection_RIGHT_PublicBlob);
                    action.ActionGroup = DT;
                    if (refAud != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = refAud;
                    }
                    try
                    {
                        action.ValidateData();
                        IDselR = mod.moduleAPI.CurrentSession.Actions.Add(action); // action.Id
                    }
                    catch (System.FormatException e)
                    {
                        mod.lastError = "Format 500 XML not validated.";
                        // The left selection is already stored, so it is removed before returning
                        // BAD_XML.
                        if (IDselL != 0)
                            mod.moduleAPI.CurrentSession.Actions.Remove(IDselL);

                        return (int)MsgAndCodes.BAD_XML;
                    }
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    if (IDselL != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDselL);

                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.FITTING_LEFT_DATA;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ModelNameL;
                    action.SetPrivateData(mod.Fitting_LEFT_PrivateDATA);
                    action.ActionGroup = DT;
                    if (IDselL != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = IDselL;
                    }
                    IDfitL = mod.moduleAPI.CurrentSession.Actions.Add(action);
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    // Both selections are already stored when the left fitting fails, so both are
                    // removed.
                    if (IDselL != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDselL);
                    if (IDselR != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDselR);

                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }

                try
                {
                    action = new Action();
                    action.DataType = new DataType();
                    action.DataType.Code = (short)DataTypeCodes.FITTING_RIGHT_DATA;
                    action.DataType.Format = 500;
                    action.DataType.FormatExt = 0;
                    action.Description = mod.ModelNameR;
                    action.SetPrivateData(mod.Fitting_RIGHT_PrivateDATA);
                    action.ActionGroup = DT;
                    if (IDselR != 0)
                    {
                        action.ReferencedActions = new int[1];
                        action.ReferencedActions[0] = IDselR;
                    }
                    mod.moduleAPI.CurrentSession.Actions.Add(action);
                }
                catch (Exception e)
                {
                    mod.lastError = e.Message;
                    // All three earlier actions are removed, newest first.
                    if (IDselR != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDselR);
                    if (IDfitL != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDfitL);
                    if (IDselL != 0)
                        mod.moduleAPI.CurrentSession.Actions.Remove(IDselL);

                    return (int)MsgAndCodes.WRITE_TO_NOAH;
                }
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = (int)MsgAndCodes.WRITE_TO_NOAH;
            }

            return iret;
        }

        /// <summary>
        /// Uses the ActionGroup of the action Noah was launched with and gathers every action of
        /// the current patient carrying that same timestamp. Four actions set sidesFounded to 3;
        /// otherwise the fitting side seen decides it, 0 for left and 1 for right, and with neither
        /// the caller's value stays. refAud takes the first reference of a selection action, or 0
        /// when it has none.
        /// </summary>
        public static int GetActionDataFromLaunch(ref int refAud, ref int sidesFounded)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            // GetLaunchInfo is read here and again inside the try; a launch without an action
            // returns NO_CURRENT_ACTION.
            if (mod.moduleAPI.GetLaunchInfo().Action == null)
                return (int)MsgAndCodes.NO_CURRENT_ACTION;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            int iret = 0;

            try
            {
                // Every action added by one write call shares this timestamp, so it serves as the
                // group key.
                DateTime date = mod.moduleAPI.GetLaunchInfo().Action.ActionGroup;

                Sessions sessions = mod.moduleAPI.CurrentPatient.Sessions;
                if (sessions.Filter != null)
                    sessions.Filter.Reset();

                // The query is deferred, so Count and the foreach below each run it over all
                // sessions.
                var actions =
                from session in sessions
                let actions_ = session.Actions
                where (null != actions_)
                from action in actions_
                where (action.ActionGroup == date)
                select action;

                // A group from writeBothData holds exactly 4 actions; one from writeLeftData holds
                // 2, selection plus left fitting, which gives sidesFounded 0.
                bool two_selected = (4 == actions.Count());
                if (two_selected) sidesFounded = 3;

                // Cleared before the search so a side missing from this group reads as null rather
                // than a previous group's data.
                mod.Retrieved_LEFT_Data = null;
                mod.Retrieved_RIGHT_Data = null;
                foreach (var item in actions)
                {
                    switch (item.DataType.Code)
                    {
                        case (short)DataTypeCodes.SELECTION_OF_LEFT_DEVICE:
                        case (short)DataTypeCodes.SELECTION_OF_RIGHT_DEVICE:
                            // With both selections present the later one met sets refAud;
                            // writeBothData gives both the same refAud.
                            refAud = (null == item.ReferencedActions)?0:item.ReferencedActions[0];
                            break;
                        case (short)DataTypeCodes.FITTING_LEFT_DATA:
                            // Kept for the getFitting...PrivateData calls; a side this group has
                            // no fitting for is left empty.
                            mod.Retrieved_LEFT_Data = item.GetPrivateData();
                            // Without a full four-action group, whichever fitting action is met
                            // last decides sidesFounded.
                            if (false == two_selected) sidesFounded = 0;
                            break;
                        case (short)DataTypeCodes.FITTING_RIGHT_DATA:
                            mod.Retrieved_RIGHT_Data = item.GetPrivateData();
                            if (false == two_selected) sidesFounded = 1;  
                            break;
                        default: break;
                    } // end of switch
                } // end of foreach
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }
            return iret;
        }

        /// <summary>
        /// Decodes the buffered left fitting data as UTF-8; until a retrieval has found a left
        /// fitting, or after one that found none, it returns NO_ACTION_PRIVATE_DATA. The buffer is
        /// not cleared, so repeated calls return the same text.
        /// </summary>
        public static int getFittingLeftPrivateData(ref string data)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.Retrieved_LEFT_Data == null)
                return (int)MsgAndCodes.NO_ACTION_PRIVATE_DATA;

            int iret = 0;

            try
            {
                data = System.Text.Encoding.UTF8.GetString(mod.Retrieved_LEFT_Data);
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Right-side twin of getFittingLeftPrivateData.
        /// </summary>
        public static int getFittingRightPrivateData(ref string data)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.Retrieved_RIGHT_Data == null)
                return (int)MsgAndCodes.NO_ACTION_PRIVATE_DATA;

            int iret = 0;

            try
            {
                data = System.Text.Encoding.UTF8.GetString(mod.Retrieved_RIGHT_Data);
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }

        /// <summary>
        /// Finds this module's newest saved selection group for the current patient, without
        /// reading the launch info, and loads it like GetActionDataFromLaunch. patient becomes 0
        /// when none exists, with 0 returned and the other outputs untouched, else 1.
        /// </summary>
        public static int CheckPatientDataFromLaunch(ref int patient, ref int refAud, ref int sidesFounded)
        {
            if (mod == null)
                return (int)MsgAndCodes.NOT_INITIALIZED;

            if (mod.ConnectedToNoah == false)
                return (int)MsgAndCodes.NOT_CONNECTED;

            if (mod.moduleAPI.CurrentPatient == null)
                return (int)MsgAndCodes.NO_CURRENT_PATIENT;

            int iret = 0;

            try
            {
                Sessions sessions = mod.moduleAPI.CurrentPatient.Sessions;
                if (sessions == null)
                    return (int)MsgAndCodes.NO_CURRENT_SESSION;

                // The filter is built from only the format 500 left and right selection data types
                // and set on the sessions before the scan below.
                DataType dtl = new DataType();
                dtl.Code = (short)DataTypeCodes.SELECTION_OF_LEFT_DEVICE;
                dtl.Format = 500;
                dtl.FormatExt = 0;
                DataType dtr = new DataType();
                dtr.Code = (short)DataTypeCodes.SELECTION_OF_RIGHT_DEVICE;
                dtr.Format = 500;
                dtr.FormatExt = 0;
                DataTypes dts = new DataTypes();
                SessionFilter flt = new SessionFilter();    
                flt.DataTypes = dts;
                flt.DataTypes.Add(dtl);
                flt.DataTypes.Add(dtr);
                sessions.Filter = flt;

                Boolean First = true;
                DateTime latestDate = mod.moduleAPI.CurrentSession != null ? mod.moduleAPI.CurrentSession.CreateDate : DateTime.MinValue;

                foreach (Session ses in sessions)
                {
                    foreach (Action act in ses.Actions)
                    {
                        // Only actions whose ModuleId equals FittingModuleID count, so groups
                        // written by other modules are passed over; the latest ActionGroup among
                        // them wins, with the first met kept on ties.
                        if (act.ModuleId == mod.GetIfsModuleID())
                        {
                            if (First)
                            {
                                latestDate = act.ActionGroup;
                                First = false;
                            }
                            else
                            {
                                DateTime DT1 = act.ActionGroup;
                                if (DateTime.Compare(DT1, latestDate) > 0)
                                {
                                    latestDate = DT1;
                                }
                            }
                        }
                    }
                }
                // Reset before the group query, which also needs the fitting actions of that
                // group; an exception before this point leaves the filter set, which the audiogram
                // functions undo by resetting first.
                sessions.Filter.Reset();
                if (First)
                {
                    // Return code 0 with patient 0 means success with nothing found, not an error.
                    patient = 0; // no any selection
                    return 0;
                }
                else
                    patient = 1;

                // Same grouping and side logic as GetActionDataFromLaunch, keyed on the latest
                // ActionGroup found above.
                var actions =
                from session in sessions
                let actions_ = session.Actions
                where (null != actions_)
                from action in actions_
                where (action.ActionGroup == latestDate)
                select action;

                bool two_selected = (4 == actions.Count());
                if (two_selected) sidesFounded = 3;

                mod.Retrieved_LEFT_Data = null;
                mod.Retrieved_RIGHT_Data = null;
                foreach (var item in actions)
                {
                    switch (item.DataType.Code)
                    {
                        case (short)DataTypeCodes.SELECTION_OF_LEFT_DEVICE:
                        case (short)DataTypeCodes.SELECTION_OF_RIGHT_DEVICE:
                            refAud = (null == item.ReferencedActions) ? 0 : item.ReferencedActions[0];
                            break;
                        case (short)DataTypeCodes.FITTING_LEFT_DATA:
                            mod.Retrieved_LEFT_Data = item.GetPrivateData();
                            if (false == two_selected) sidesFounded = 0;
                            break;
                        case (short)DataTypeCodes.FITTING_RIGHT_DATA:
                            mod.Retrieved_RIGHT_Data = item.GetPrivateData();
                            if (false == two_selected) sidesFounded = 1;  
                            break;
                    } // end of switch
                } // end of foreach
            }
            catch (Exception e)
            {
                mod.lastError = e.Message;
                iret = -1;
            }

            return iret;
        }
	} // end of public class modNoah
} // end of namespace ifsModNoah
