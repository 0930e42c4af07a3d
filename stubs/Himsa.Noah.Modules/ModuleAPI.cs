// Stand-in for Noah 4's module API (assembly and namespace Himsa.Noah.Modules). Noah is a host
// program and is not rebuilt: this is one in-memory Noah per process, with only the members that
// ifsModNoah calls and the setup surface in NoahStandIn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Himsa.Noah.Modules
{
    /// <summary>
    /// What Noah asks the connected module before it switches the patient or closes.
    /// </summary>
    public interface ICallbackHandler
    {
        bool AcceptToDisconnect();
        bool CanSwitchPatient();
    }

    public enum ConnectRes
    {
        Success,
        NoahNotRunning
    }

    public enum NotificationType
    {
        Actions,
        Sessions,
        NotifyClose,
        Launch,
        Lost,
        NewPatient,
        Patient,
        Patients,
        SettingsChanged,
        ListClosed,
        AskClose
    }

    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(NotificationType notification, int actionId)
        {
            Notification = notification;
            ActionId = actionId;
        }

        public NotificationType Notification { get; private set; }
        public int ActionId { get; private set; }
    }

    public class EventPublisher
    {
        public event EventHandler Notify;

        internal void Raise(NotifyEventArgs e)
        {
            if (Notify != null)
                Notify(this, e);
        }
    }

    public class NoahProperties
    {
        public class NoahVersion
        {
            public int FileMajorPart { get; internal set; }
            public int FileMinorPart { get; internal set; }
        }

        public NoahVersion ClientVersion { get; internal set; }
        public long MaxBigBlobSize { get; internal set; }
        public long MaxSmallBlobSize { get; internal set; }
        public bool? ModulesCanSetPatient { get; internal set; }
    }

    public class DataType
    {
        public short Code { get; set; }
        public short Format { get; set; }
        public short FormatExt { get; set; }
    }

    public class DataTypes : IEnumerable<DataType>
    {
        private readonly List<DataType> m_List = new List<DataType>();

        public void Add(DataType dataType)
        {
            m_List.Add(dataType);
        }

        public IEnumerator<DataType> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Limits the actions a patient's sessions show to its data types, until Reset.
    /// </summary>
    public class SessionFilter
    {
        public DataTypes DataTypes { get; set; }

        public void Reset()
        {
            DataTypes = null;
        }

        internal bool Passes(Action action)
        {
            return DataTypes == null || !DataTypes.Any() ||
                DataTypes.Any(d => d.Code == action.DataType.Code && d.Format == action.DataType.Format);
        }
    }

    public class Action
    {
        private byte[] m_PublicData;
        private byte[] m_PrivateData;

        public int Id { get; internal set; }
        public int ModuleId { get; internal set; }
        public DateTime CreateDate { get; internal set; }
        public DataType DataType { get; set; }
        public string Description { get; set; }
        public DateTime ActionGroup { get; set; }
        public int[] ReferencedActions { get; set; }

        public byte[] GetPublicData()
        {
            return m_PublicData;
        }

        public void SetPublicData(byte[] data)
        {
            m_PublicData = data;
        }

        public byte[] GetPrivateData()
        {
            return m_PrivateData;
        }

        public void SetPrivateData(byte[] data)
        {
            m_PrivateData = data;
        }

        /// <summary>
        /// Format 500 public data must be well-formed XML.
        /// </summary>
        public void ValidateData()
        {
            if (DataType.Format != 500)
                return;
            try
            {
                new XmlDocument().LoadXml(Encoding.UTF8.GetString(m_PublicData ?? new byte[0]));
            }
            catch (XmlException e)
            {
                throw new FormatException("The public data is not well-formed XML: " + e.Message, e);
            }
        }

        /// <summary>
        /// A copy of this action with its public data in format 500, an XML document built from
        /// the bytes of the original.
        /// </summary>
        public object ConvertData(int format)
        {
            if (format != 500)
                throw new NotSupportedException("Only conversion to format 500 is served.");
            Action converted = (Action)MemberwiseClone();
            converted.DataType = new DataType { Code = DataType.Code, Format = 500, FormatExt = 0 };
            converted.SetPublicData(Encoding.UTF8.GetBytes("<ConvertedData fromFormat=\"" + DataType.Format + "\">" +
                Convert.ToBase64String(m_PublicData ?? new byte[0]) + "</ConvertedData>"));
            return converted;
        }
    }

    /// <summary>
    /// A session's actions, as its patient's session filter lets them be seen.
    /// </summary>
    public class Actions : IEnumerable<Action>
    {
        private readonly Session m_Session;
        internal readonly List<Action> m_List = new List<Action>();

        internal Actions(Session session)
        {
            m_Session = session;
        }

        /// <summary>
        /// Stores the action with a new id, its create date and the connected module's id.
        /// </summary>
        public int Add(Action action)
        {
            return NoahStandIn.Store(m_Session, action, DateTime.Now);
        }

        public void Remove(int id)
        {
            m_List.RemoveAll(a => a.Id == id);
        }

        public IEnumerator<Action> GetEnumerator()
        {
            SessionFilter filter = m_Session.Owner.Filter;
            return m_List.Where(a => filter == null || filter.Passes(a)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Session
    {
        internal Session(Sessions owner, DateTime createDate)
        {
            Owner = owner;
            CreateDate = createDate;
            Actions = new Actions(this);
        }

        internal Sessions Owner { get; private set; }
        public DateTime CreateDate { get; private set; }
        public Actions Actions { get; private set; }
    }

    public class Sessions : IEnumerable<Session>
    {
        internal readonly List<Session> m_List = new List<Session>();

        public SessionFilter Filter { get; set; }

        public IEnumerator<Session> GetEnumerator()
        {
            return m_List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Patient
    {
        public string FirstName { get; internal set; }
        public string LastName { get; internal set; }
        public int Gender { get; internal set; }
        public Sessions Sessions { get; internal set; }
    }

    public class LaunchInfo
    {
        public Action Action { get; internal set; }
        public DateTime? ActionGroup { get; internal set; }
        public bool Print { get; internal set; }
    }

    /// <summary>
    /// A module's connection to Noah.
    /// </summary>
    public class ModuleAPI
    {
        public ModuleAPI()
        {
            EventPublisher = new EventPublisher();
        }

        public EventPublisher EventPublisher { get; private set; }

        public ConnectRes Connect(int moduleId, ICallbackHandler handler, bool noNotifyCloseRequest, bool stayConnectedOnPatientSwitch)
        {
            if (!NoahStandIn.IsRunning)
                return ConnectRes.NoahNotRunning;
            NoahStandIn.Attach(this, moduleId, handler);
            return ConnectRes.Success;
        }

        /// <summary>
        /// The connect of Noah 4.2 and 4.3, which throws when Noah is not running.
        /// </summary>
        public void Connect(int moduleId, ICallbackHandler handler)
        {
            if (!NoahStandIn.IsRunning)
                throw new InvalidOperationException("Noah is not running.");
            NoahStandIn.Attach(this, moduleId, handler);
        }

        public void Disconnect()
        {
            NoahStandIn.Detach(this);
        }

        public bool IsNoahAlive()
        {
            return NoahStandIn.IsRunning;
        }

        public static NoahProperties GetNoahProperties()
        {
            return new NoahProperties
            {
                ClientVersion = new NoahProperties.NoahVersion { FileMajorPart = NoahStandIn.MajorVersion, FileMinorPart = NoahStandIn.MinorVersion },
                MaxBigBlobSize = NoahStandIn.MaxBigBlobSize,
                MaxSmallBlobSize = NoahStandIn.MaxSmallBlobSize,
                ModulesCanSetPatient = true
            };
        }

        public LaunchInfo GetLaunchInfo()
        {
            return new LaunchInfo { Action = NoahStandIn.LaunchAction, ActionGroup = NoahStandIn.LaunchActionGroup, Print = NoahStandIn.LaunchPrint };
        }

        public Patient CurrentPatient
        {
            get { return NoahStandIn.CurrentPatient; }
        }

        /// <summary>
        /// The current patient's session of today, null when there is none.
        /// </summary>
        public Session CurrentSession
        {
            get { return CurrentPatient == null ? null : CurrentPatient.Sessions.m_List.LastOrDefault(s => s.CreateDate.Date == DateTime.Today); }
        }

        public int LanguageId
        {
            get { return NoahStandIn.LanguageId; }
        }

        /// <summary>
        /// Makes the given patient current, or with null the one Noah picks (the newest); false
        /// when there is none or the connected module refuses the switch.
        /// </summary>
        public bool SetPatientByInfo(Patient patient, out int secondaryDataCount)
        {
            secondaryDataCount = 0;
            return NoahStandIn.SwitchPatient(patient ?? NoahStandIn.Patients.LastOrDefault());
        }
    }

    /// <summary>
    /// The one Noah of this process and its setup surface: patients, start and stop, version,
    /// blob sizes, language, the launch action, notifications, patient switch and close.
    /// </summary>
    public static class NoahStandIn
    {
        #region "Member Variables"

        internal static readonly List<Patient> Patients = new List<Patient>();
        private static ModuleAPI s_Module;
        private static int s_ModuleId;
        private static ICallbackHandler s_Handler;
        private static int s_NextActionId = 1;

        internal static bool IsRunning { get; private set; }
        internal static int MajorVersion { get; private set; }
        internal static int MinorVersion { get; private set; }
        public static long MaxBigBlobSize { get; set; }
        public static long MaxSmallBlobSize { get; set; }
        public static int LanguageId { get; set; }
        internal static Patient CurrentPatient { get; private set; }
        internal static Action LaunchAction { get; private set; }
        internal static DateTime? LaunchActionGroup { get; private set; }
        internal static bool LaunchPrint { get; private set; }

        #endregion "Member Variables"

        static NoahStandIn()
        {
            MajorVersion = 4;
            MinorVersion = 4;
            MaxBigBlobSize = 1048576;
            MaxSmallBlobSize = 65536;
            LanguageId = 1033;
        }

        #region "Setup"

        /// <summary>
        /// Noah starts with no module connected, no patient selected and no launch action.
        /// </summary>
        public static void Start()
        {
            Stop();
            IsRunning = true;
            CurrentPatient = null;
            SetLaunch(null, null, false);
        }

        public static void Stop()
        {
            IsRunning = false;
            s_Module = null;
            s_Handler = null;
        }

        public static void SetVersion(int major, int minor)
        {
            MajorVersion = major;
            MinorVersion = minor;
        }

        public static Patient AddPatient(string firstName, string lastName, int gender)
        {
            Patient patient = new Patient { FirstName = firstName, LastName = lastName, Gender = gender, Sessions = new Sessions() };
            Patients.Add(patient);
            return patient;
        }

        public static Session AddSession(Patient patient, DateTime createDate)
        {
            Session session = new Session(patient.Sessions, createDate);
            patient.Sessions.m_List.Add(session);
            return session;
        }

        /// <summary>
        /// Stores an action as another module or an earlier day left it; returns its id.
        /// </summary>
        public static int AddAction(Session session, Action action, DateTime createDate)
        {
            return Store(session, action, createDate);
        }

        public static void SetLaunch(Action action, DateTime? actionGroup, bool print)
        {
            LaunchAction = action;
            LaunchActionGroup = actionGroup;
            LaunchPrint = print;
        }

        public static void Notify(NotificationType notification, int actionId)
        {
            if (s_Module != null)
                s_Module.EventPublisher.Raise(new NotifyEventArgs(notification, actionId));
        }

        /// <summary>
        /// Asks the connected module first; false when there is no patient or it refuses.
        /// </summary>
        public static bool SwitchPatient(Patient patient)
        {
            if (patient == null || (s_Handler != null && !s_Handler.CanSwitchPatient()))
                return false;
            CurrentPatient = patient;
            return true;
        }

        /// <summary>
        /// Asks the connected module first; false when it refuses, and Noah stays running.
        /// </summary>
        public static bool Close()
        {
            if (s_Handler != null && !s_Handler.AcceptToDisconnect())
                return false;
            Stop();
            return true;
        }

        #endregion "Setup"

        #region "Module API"

        internal static void Attach(ModuleAPI module, int moduleId, ICallbackHandler handler)
        {
            s_Module = module;
            s_ModuleId = moduleId;
            s_Handler = handler;
        }

        internal static void Detach(ModuleAPI module)
        {
            if (s_Module == module)
            {
                s_Module = null;
                s_ModuleId = 0;
                s_Handler = null;
            }
        }

        internal static int Store(Session session, Action action, DateTime createDate)
        {
            if (Length(action.GetPublicData()) > MaxBigBlobSize || Length(action.GetPrivateData()) > MaxBigBlobSize)
                throw new InvalidOperationException("The action's data is bigger than the " + MaxBigBlobSize + " bytes Noah takes.");
            action.Id = s_NextActionId++;
            action.CreateDate = createDate;
            action.ModuleId = s_ModuleId;
            session.Actions.m_List.Add(action);
            return action.Id;
        }

        private static long Length(byte[] data)
        {
            return data == null ? 0 : data.Length;
        }

        #endregion "Module API"
    }
}
