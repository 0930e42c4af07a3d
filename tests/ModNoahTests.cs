/*
 * Tests the static modNoah entry points the same way the IFS host calls them, running against the
 * in-process NoahStandIn. Each test starts from a terminated module and a running NoahStandIn at
 * version 4.4. The host callback is answered from m_Answer and every question code is recorded.
 * Forwarded events are recorded as "name id" strings. Helpers build a patient with one session and
 * an audiogram, marshal text into unmanaged blobs for the setters, and pick out the actions
 * modNoah wrote. Tests cover the normal jobs first: connecting, reading patient data and
 * audiograms, writing and reading fittings, and notifications. Then they cover version checks,
 * missing data, XML validation, size limits and rollback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Himsa.Noah.Modules;
using ifsModNoah;
using Xunit;
using Action = Himsa.Noah.Modules.Action;

namespace Tests
{
    /// <summary>
    /// Part 003: modNoah's entry points as the IFS host calls them, on the Noah stand-in.
    /// </summary>
    public unsafe class ModNoahTests : IDisposable
    {
        /// <summary>
        /// The module ID expected on written actions after initialize(3, 7): 3 in the high 16 bits
        /// plus 7, which is 196608 + 7 = 196615.
        /// </summary>
        private const int MODULE_ID = (3 << 16) + 7;
        private readonly List<int> m_Questions = new List<int>();
        private readonly List<string> m_Events = new List<string>();
        private int m_Answer = 1;
        private Patient m_Patient;
        private Session m_Session;
        private int m_AudiogramId;

        public ModNoahTests()
        {
            // modNoah is static, so state left by the previous test is cleared before NoahStandIn
            // is set up again.
            modNoah.terminate();
            NoahStandIn.Start();
            NoahStandIn.SetVersion(4, 4);
            // The size limit NoahStandIn applies to blobs; the size tests lower it to 100.
            NoahStandIn.MaxBigBlobSize = 1048576;
            // Every question code the host is asked goes into m_Questions, and the reply is
            // m_Answer, which starts at 1; the tests treat 1 as accept and 0 as refuse.
            IFSHandle.SetCallBackHandler(new Func<int, int>(code => { m_Questions.Add(code); return m_Answer; }));
            // Event codes are cast to IFS_PVT_EVENT_HANDLER so the recorded strings show enum
            // names, for example "NOTIFICATION_ACTIONS 42".
            IFSHandle.SetEventHandler(new System.Action<int, int>((code, id) => m_Events.Add((IFS_PVT_EVENT_HANDLER)code + " " + id)));
        }

        public void Dispose()
        {
            modNoah.terminate();
        }

        /// <summary>
        /// Adds an audiogram action with the given creation time and returns its ID, which later
        /// tests compare against audiogram IDs that modNoah returns.
        /// </summary>
        private static int Audiogram(Session session, string xml, DateTime created, short format = 500)
        {
            Action audiogram = new Action { DataType = new DataType { Code = (short)DataTypeCodes.AUDIOGRAMMA, Format = format } };
            // Only format 500 carries the given XML as UTF-8; any other format gets a zero-filled
            // byte array and xml is ignored.
            audiogram.SetPublicData(format == 500 ? Encoding.UTF8.GetBytes(xml) : new byte[19472]);
            return NoahStandIn.AddAction(session, audiogram, created);
        }

        /// <summary>
        /// A current patient with one session and an audiogram, then initialize and exp_connect.
        /// </summary>
        private void Connect(int sessionDaysAgo = 0)
        {
            // The patient gets gender 2, and the session starts sessionDaysAgo days before today,
            // so Connect(7) leaves no session dated today.
            m_Patient = NoahStandIn.AddPatient("Ada", "Lovelace", 2);
            m_Session = NoahStandIn.AddSession(m_Patient, DateTime.Today.AddDays(-sessionDaysAgo));
            m_AudiogramId = Audiogram(m_Session, "<Audiogram>35</Audiogram>", DateTime.Now.AddHours(-1));
            NoahStandIn.SwitchPatient(m_Patient);
            Assert.Equal(0, modNoah.initialize(3, 7));
            Assert.Equal(0, modNoah.exp_connect());
        }

        /// <summary>
        /// Copies text into ANSI unmanaged memory, passes the pointer to the setter, frees the
        /// memory in finally even if the setter throws, and returns the setter's code.
        /// </summary>
        private static int Blob(string text, Func<IntPtr, int> setter)
        {
            IntPtr data = Marshal.StringToHGlobalAnsi(text);
            try
            {
                return setter(data);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        /// <summary>
        /// Sets the same product and model names on both sides and then the four blobs, ignoring
        /// every return code; tests that care about those codes call Blob directly.
        /// </summary>
        private static void SetFitting(string selectionLeft, string selectionRight, string fittingLeft, string fittingRight)
        {
            string product = "Aria", model = "Aria RIC";
            modNoah.setLeftProductNames(ref product, ref model);
            modNoah.setRightProductNames(ref product, ref model);
            Blob(selectionLeft, p => modNoah.setSelectionLeftPublicBlob((sbyte*)p));
            Blob(selectionRight, p => modNoah.setSelectionRightPublicBlob((sbyte*)p));
            Blob(fittingLeft, p => modNoah.setFittingLeftPrivateData((sbyte*)p));
            Blob(fittingRight, p => modNoah.setFittingRightPrivateData((sbyte*)p));
        }

        /// <summary>
        /// Everything in the session except the audiogram Connect added, so the result is only what
        /// the test's own write calls produced.
        /// </summary>
        private List<Action> Written()
        {
            return m_Session.Actions.Where(a => a.Id != m_AudiogramId).ToList();
        }

        /// <summary>
        /// getLastError's return code is ignored here, and the text it fills in is returned.
        /// </summary>
        private static string LastError()
        {
            string error = null;
            modNoah.getLastError(ref error);
            return error;
        }

        #region "Jobs"

        [Fact]
        public void Lifecycle_EntryPointsWorkOnlyBetweenInitializeAndTerminate()
        {
            string text = "";
            // Before initialize, calls fail with NOT_INITIALIZED, and so does getLastError itself.
            Assert.Equal((int)MsgAndCodes.NOT_INITIALIZED, modNoah.exp_connect());
            Assert.Equal((int)MsgAndCodes.NOT_INITIALIZED, modNoah.getLastError(ref text));

            Assert.Equal(0, modNoah.initialize(3, 7));
            Assert.Equal(0, modNoah.getLastError(ref text));

            // After terminate, calls fail again with NOT_INITIALIZED.
            Assert.Equal(0, modNoah.terminate());
            Assert.Equal((int)MsgAndCodes.NOT_INITIALIZED, modNoah.check());
        }

        [Fact]
        public void Connect_Noah44_ConnectsWithTheModuleIdAndHooksNotifications()
        {
            Connect();

            int audID = 0;
            string data = "";
            Assert.Equal(0, modNoah.GetLatestAudiogram(ref audID, ref data));
            SetFitting("<Selection />", "<Selection />", "left", "right");
            Assert.Equal(0, modNoah.writeLeftData(0));
            // Every action that writeLeftData added carries MODULE_ID, which is built from the two
            // initialize arguments.
            Assert.All(Written(), a => Assert.Equal(MODULE_ID, a.ModuleId));

            // A launch notification reaching m_Events shows that exp_connect also hooked up Noah's
            // notifications.
            NoahStandIn.Notify(NotificationType.Launch, 0);
            Assert.Equal(new[] { "NOTIFICATION_LAUNCH 0" }, m_Events);
        }

        [Fact]
        public void Check_TellsWhetherNoahAnswers()
        {
            Connect();
            Assert.Equal(0, modNoah.check());

            NoahStandIn.Stop();
            // Once NoahStandIn stops, check reports NOAH_NOT_RESPONSE.
            Assert.Equal((int)MsgAndCodes.NOAH_NOT_RESPONSE, modNoah.check());
        }

        [Fact]
        public void Disconnect_LeavesNoahAndNotConnected()
        {
            Connect();

            Assert.Equal(0, modNoah.exp_Disconnect());

            int audID = 0;
            string data = "";
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.GetLatestAudiogram(ref audID, ref data));
            // After disconnecting, notifications no longer reach the event handler.
            NoahStandIn.Notify(NotificationType.Actions, 1);
            Assert.Empty(m_Events);
        }

        [Fact]
        public void LaunchInfo_TellsReadWriteOrPrint()
        {
            Connect();
            Assert.Equal(0, modNoah.getLaunchInfo());

            Action launched = m_Session.Actions.First();
            // With the session's first action launched, a null date and false give
            // LAUNCH_READ_WRITE, while a date and true give LAUNCH_PRINT.
            NoahStandIn.SetLaunch(launched, null, false);
            Assert.Equal((int)MsgAndCodes.LAUNCH_READ_WRITE, modNoah.getLaunchInfo());

            NoahStandIn.SetLaunch(launched, DateTime.Today, true);
            Assert.Equal((int)MsgAndCodes.LAUNCH_PRINT, modNoah.getLaunchInfo());
        }

        [Fact]
        public void Patient_NameGenderAndLanguage()
        {
            Connect();
            NoahStandIn.LanguageId = 1031;

            string name = "";
            int gender = 0, language = 0;
            Assert.Equal(0, modNoah.getPatientName(ref name));
            Assert.Equal(0, modNoah.getPatientGender(ref gender));
            Assert.Equal(0, modNoah.GetLanguageId(ref language));

            // The name is first and last name joined by one space; gender is the value passed to
            // AddPatient, and the language is read from NoahStandIn.LanguageId.
            Assert.Equal("Ada Lovelace", name);
            Assert.Equal(2, gender);
            Assert.Equal(1031, language);
        }

        [Fact]
        public void SetPatient_SelectsThePatientNoahPicks_UnlessTheHostRefuses()
        {
            Connect();
            NoahStandIn.AddPatient("Alan", "Turing", 1);

            // Question code 2 asks the host before the patient is switched; answer 0 cancels the
            // switch.
            m_Answer = 0;
            Assert.Equal((int)MsgAndCodes.NOAH_SWITCH_PATIENT_CANCELED, modNoah.setPatient());
            Assert.Equal(new[] { 2 }, m_Questions);

            m_Answer = 1;
            // Answer 1 makes the newly added patient current.
            Assert.Equal(0, modNoah.setPatient());
            string name = "";
            modNoah.getPatientName(ref name);
            Assert.Equal("Alan Turing", name);
        }

        [Fact]
        public void Audiograms_ById_AndTheLatest_Format500AsIsAndOlderFormatsConverted()
        {
            Connect();
            // Adds a format 500 audiogram from two days ago and a format 150 one created now; the
            // latter is the newest of the three.
            int older = Audiogram(m_Session, "<Audiogram>older</Audiogram>", DateTime.Now.AddDays(-2));
            int binary = Audiogram(m_Session, null, DateTime.Now, 150);

            string data = "";
            Assert.Equal(0, modNoah.GetAudiogramById(older, ref data));
            Assert.Equal("<Audiogram>older</Audiogram>", data);

            int audID = 0;
            // The latest audiogram is chosen by creation time, so the format 150 audiogram wins
            // over the one created an hour ago.
            Assert.Equal(0, modNoah.GetLatestAudiogram(ref audID, ref data));
            Assert.Equal(binary, audID);
            // Formats other than 500 come back converted, tagged with the source format; format
            // 500 XML is returned as stored.
            Assert.StartsWith("<ConvertedData fromFormat=\"150\">", data);

            // An unknown ID gives AUDIOGRAM_NOT_FOUND, while a patient with no audiograms at all
            // gives AUDIOGRAMS_NOT_FOUND.
            Assert.Equal((int)MsgAndCodes.AUDIOGRAM_NOT_FOUND, modNoah.GetAudiogramById(9999, ref data));
        }

        [Fact]
        public void SaveFitting_EachSideAndBoth_WriteSelectionsAndFittingsInOneGroup()
        {
            Connect();
            SetFitting("<Selection side=\"L\" />", "<Selection side=\"R\" />", "gain=12", "gain=14");

            Assert.Equal(0, modNoah.writeLeftData(m_AudiogramId));
            Assert.Equal(0, modNoah.writeRightData(m_AudiogramId));
            Assert.Equal(0, modNoah.writeBothData(m_AudiogramId));

            List<Action> written = Written();
            // Each side writes a selection and a fitting: left 2, right 2 and both 4, for 8 in
            // total, in that order.
            Assert.Equal(8, written.Count);
            Action selection = written[0], fitting = written[1];
            // The descriptions are built from the product name and the model name set in
            // SetFitting, followed by the side.
            Assert.Equal("Aria Selected for Left", selection.Description);
            Assert.Equal("<Selection side=\"L\" />", Encoding.UTF8.GetString(selection.GetPublicData()));
            // The selection refers to the audiogram passed to the write, and the fitting refers to
            // the selection.
            Assert.Equal(new[] { m_AudiogramId }, selection.ReferencedActions);
            Assert.Equal("Fitting for Aria RIC Left", fitting.Description);
            Assert.Equal("gain=12", Encoding.UTF8.GetString(fitting.GetPrivateData()));
            Assert.Equal(new[] { selection.Id }, fitting.ReferencedActions);
            Assert.Equal(selection.ActionGroup, fitting.ActionGroup);
            // The four actions from writeBothData, at indexes 4 to 7, share one group, and no
            // earlier action is in that group, so each write call opens a group of its own.
            Assert.Equal(4, written.Count(a => a.ActionGroup == written[4].ActionGroup));
        }

        [Fact]
        public void ReadFitting_TheLatestGroupOfBothSides_FromThePatient()
        {
            Connect();
            // An older left-only group is written first, so the read below must pick the newer
            // both-sides group.
            SetFitting("<Selection />", "<Selection />", "old left", "old right");
            modNoah.writeLeftData(m_AudiogramId);
            SetFitting("<Selection />", "<Selection />", "gain=12", "gain=14");
            modNoah.writeBothData(m_AudiogramId);

            int patient = 0, refAud = 0, sides = -1;
            Assert.Equal(0, modNoah.CheckPatientDataFromLaunch(ref patient, ref refAud, ref sides));

            string left = "", right = "";
            Assert.Equal(0, modNoah.getFittingLeftPrivateData(ref left));
            Assert.Equal(0, modNoah.getFittingRightPrivateData(ref right));
            // Patient code 1, the referenced audiogram, and 3 for both sides; a left-only group
            // reads as 0.
            Assert.Equal(new[] { 1, m_AudiogramId, 3 }, new[] { patient, refAud, sides });
            Assert.Equal("gain=12", left);
            Assert.Equal("gain=14", right);
        }

        [Fact]
        public void ReadFitting_TheLaunchedGroup_OneSide()
        {
            Connect();
            int refAud = 0, sides = -1;
            // Without a launched action, there is nothing to read.
            Assert.Equal((int)MsgAndCodes.NO_CURRENT_ACTION, modNoah.GetActionDataFromLaunch(ref refAud, ref sides));

            SetFitting("<Selection />", "<Selection />", "left only", "unused");
            modNoah.writeRightData(0);
            modNoah.writeLeftData(m_AudiogramId);
            // Launches the left fitting, the last action written, so the read uses its group and
            // not the right group written before it.
            NoahStandIn.SetLaunch(Written().Last(), null, false);

            Assert.Equal(0, modNoah.GetActionDataFromLaunch(ref refAud, ref sides));
            string left = "";
            modNoah.getFittingLeftPrivateData(ref left);
            Assert.Equal(new[] { m_AudiogramId, 0 }, new[] { refAud, sides });
            Assert.Equal("left only", left);
        }

        [Fact]
        public void NoahAsks_TheHostAnswersAcceptToDisconnectAndCanSwitchPatient()
        {
            Connect();

            // With answer 0, Noah's close and patient switch are both refused, and they ask
            // question codes 1 and 2, in that order.
            m_Answer = 0;
            Assert.False(NoahStandIn.Close());
            Assert.False(NoahStandIn.SwitchPatient(NoahStandIn.AddPatient("Alan", "Turing", 1)));
            Assert.Equal(new[] { 1, 2 }, m_Questions);

            // A host handler that throws also refuses the close, and the failure is recorded where
            // getLastError can read it.
            IFSHandle.SetCallBackHandler(new Func<int, int>(code => { throw new InvalidOperationException("host busy"); }));
            Assert.False(NoahStandIn.Close());
            Assert.NotEqual("", LastError());

            IFSHandle.SetCallBackHandler(new Func<int, int>(code => 1));
            Assert.True(NoahStandIn.Close());
            // Once the host accepts, Noah closes and check no longer gets an answer.
            Assert.Equal((int)MsgAndCodes.NOAH_NOT_RESPONSE, modNoah.check());
        }

        [Fact]
        public void Notifications_AreHandedOnWithTheirActionIdWhereTheyCarryOne()
        {
            Connect();

            NoahStandIn.Notify(NotificationType.Actions, 42);
            NoahStandIn.Notify(NotificationType.Sessions, 7);
            NoahStandIn.Notify(NotificationType.Patient, 9);
            NoahStandIn.Notify(NotificationType.ListClosed, 5);
            NoahStandIn.Notify(NotificationType.SettingsChanged, 0);

            // Actions and sessions keep their IDs, a patient notification is passed on with 0, and
            // list-closed is not passed on at all.
            Assert.Equal(new[] { "NOTIFICATION_ACTIONS 42", "NOTIFICATION_SESSIONS 7", "NOTIFICATION_PATIENT 0", "NOTIFICATION_SETTINGSCHANGED 0" }, m_Events);

            // A throwing event handler must not let the exception escape Notify; the test fails if
            // it does.
            IFSHandle.SetEventHandler(new System.Action<int, int>((code, id) => { throw new InvalidOperationException("host failed"); }));
            NoahStandIn.Notify(NotificationType.Lost, 0);
        }

        #endregion "Jobs"

        #region "Rules and error paths"

        [Fact]
        public void Connect_Noah3_IsRefusedWithNoahVersion()
        {
            // Version 3.0 is refused with NOAH_VERSION, and the module stays unconnected.
            NoahStandIn.SetVersion(3, 0);
            modNoah.initialize(3, 7);

            Assert.Equal((int)MsgAndCodes.NOAH_VERSION, modNoah.exp_connect());
            int patient = 0, refAud = 0, sides = 0;
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.CheckPatientDataFromLaunch(ref patient, ref refAud, ref sides));
        }

        [Fact]
        public void Connect_Noah43_UsesTheOldConnect_WhoseErrorGetLastErrorReadsOnceAndClears()
        {
            // Version 4.3 connects and reads data like 4.4 does.
            NoahStandIn.SetVersion(4, 3);
            Connect();
            int audID = 0;
            string data = "";
            Assert.Equal(0, modNoah.GetLatestAudiogram(ref audID, ref data));

            modNoah.terminate();
            modNoah.initialize(3, 7);
            NoahStandIn.Stop();
            // On 4.3, a failed connect leaves "Noah is not running.", and the first getLastError
            // returns it and clears it, so the second returns an empty string.
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.exp_connect());
            Assert.Equal("Noah is not running.", LastError());
            Assert.Equal("", LastError());

            // On 4.4, the failure message quotes the reason Noah gave, and data calls still report
            // NOT_CONNECTED.
            NoahStandIn.SetVersion(4, 4);
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.exp_connect());
            Assert.Equal("Noah refused the connection: NoahNotRunning", LastError());
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.GetLatestAudiogram(ref audID, ref data));
        }

        [Fact]
        public void NoSessionOfToday_TheAudiogramAndTheFittingOfAnEarlierDayAreStillRead()
        {
            // The only session is seven days old, so there is no session of today.
            Connect(7);
            // The selection and fitting are grouped under the session's creation date, and only
            // the selection refers to the audiogram.
            Action selection = new Action { DataType = new DataType { Code = (short)DataTypeCodes.SELECTION_OF_LEFT_DEVICE, Format = 500 }, ActionGroup = m_Session.CreateDate, ReferencedActions = new[] { m_AudiogramId } };
            Action fitting = new Action { DataType = new DataType { Code = (short)DataTypeCodes.FITTING_LEFT_DATA, Format = 500 }, ActionGroup = m_Session.CreateDate };
            fitting.SetPrivateData(Encoding.UTF8.GetBytes("gain=10"));
            NoahStandIn.AddAction(m_Session, selection, m_Session.CreateDate);
            NoahStandIn.AddAction(m_Session, fitting, m_Session.CreateDate);

            int audID = 0, patient = 0, refAud = 0, sides = -1;
            string data = "";
            Assert.Equal(0, modNoah.GetLatestAudiogram(ref audID, ref data));
            Assert.Equal(m_AudiogramId, audID);
            Assert.Equal(0, modNoah.CheckPatientDataFromLaunch(ref patient, ref refAud, ref sides));
            Assert.Equal(0, modNoah.getFittingLeftPrivateData(ref data));
            // Reading from the earlier session gives patient 1, the audiogram, and 0 for a
            // left-only group.
            Assert.Equal(new[] { 1, m_AudiogramId, 0 }, new[] { patient, refAud, sides });
            Assert.Equal("gain=10", data);
        }

        [Fact]
        public void NoCurrentPatient_IsReportedBeforeOneIsSelected()
        {
            // Connected, but no patient was switched to in NoahStandIn, so data calls report
            // NO_CURRENT_PATIENT.
            modNoah.initialize(3, 7);
            modNoah.exp_connect();

            string name = "";
            int audID = 0;
            Assert.Equal((int)MsgAndCodes.NO_CURRENT_PATIENT, modNoah.getPatientName(ref name));
            Assert.Equal((int)MsgAndCodes.NO_CURRENT_PATIENT, modNoah.GetLatestAudiogram(ref audID, ref name));
            Assert.Equal((int)MsgAndCodes.NO_CURRENT_PATIENT, modNoah.writeBothData(0));
        }

        [Fact]
        public void NotConnected_IsReportedByTheDataCallsBeforeExpConnect()
        {
            // Initialized but never connected: reads, writes and setters all report NOT_CONNECTED.
            modNoah.initialize(3, 7);
            string data = "";
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.GetAudiogramById(1, ref data));
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.writeLeftData(0));
            Assert.Equal((int)MsgAndCodes.NOT_CONNECTED, modNoah.setLeftProductNames(ref data, ref data));
        }

        [Fact]
        public void AudiogramsNotFound_WhenThePatientHasNone()
        {
            Connect();
            // Removes the only audiogram, leaving the patient with none.
            m_Session.Actions.Remove(m_AudiogramId);

            int audID = 0;
            string data = "";
            Assert.Equal((int)MsgAndCodes.AUDIOGRAMS_NOT_FOUND, modNoah.GetLatestAudiogram(ref audID, ref data));
        }

        [Fact]
        public void BadXml_AddsNothing_AndARightSideFailureTakesTheLeftBack()
        {
            Connect();

            // Invalid left selection XML makes writeBothData fail before anything is written.
            SetFitting("not xml", "<Selection />", "left", "right");
            Assert.Equal((int)MsgAndCodes.BAD_XML, modNoah.writeBothData(0));
            Assert.Empty(Written());

            // Invalid right selection XML fails both writeBothData and writeRightData, and the
            // valid left selection is not left behind either.
            SetFitting("<Selection />", "<broken", "left", "right");
            Assert.Equal((int)MsgAndCodes.BAD_XML, modNoah.writeBothData(0));
            Assert.Equal((int)MsgAndCodes.BAD_XML, modNoah.writeRightData(0));
            Assert.Empty(Written());
            Assert.Equal("Format 500 XML not validated.", LastError());
        }

        [Fact]
        public void WriteBothData_RollsBackEveryActionWhenTheLastWriteFails()
        {
            // Lowers the blob limit to 100 before connecting.
            NoahStandIn.MaxBigBlobSize = 100;
            Connect();

            SetFitting("<Selection />", "<Selection />", "left", "");
            // 101 characters is one over the limit, so the right fitting setter reports
            // BIG_FITTING_DATA.
            Assert.Equal((int)MsgAndCodes.BIG_FITTING_DATA, Blob(new string('x', 101), p => modNoah.setFittingRightPrivateData((sbyte*)p)));

            // The both-sides write fails with WRITE_TO_NOAH, no action is left in the session, and
            // the error names the size.
            Assert.Equal((int)MsgAndCodes.WRITE_TO_NOAH, modNoah.writeBothData(0));
            Assert.Empty(Written());
            Assert.Contains("bigger than", LastError());
        }

        [Fact]
        public void BigSelectionBlob_IsAWarning_TheBlobIsKept()
        {
            NoahStandIn.MaxBigBlobSize = 100;
            Connect();

            // 3 + 93 + 4 = 100 characters fits the limit and returns 0; one more character, 101 in
            // total, returns BIG_SELECTION_BLOB on either side.
            Assert.Equal(0, Blob("<S>" + new string('x', 93) + "</S>", p => modNoah.setSelectionLeftPublicBlob((sbyte*)p)));
            Assert.Equal((int)MsgAndCodes.BIG_SELECTION_BLOB, Blob("<S>" + new string('x', 94) + "</S>", p => modNoah.setSelectionLeftPublicBlob((sbyte*)p)));
            Assert.Equal((int)MsgAndCodes.BIG_SELECTION_BLOB, Blob("<S>" + new string('x', 94) + "</S>", p => modNoah.setSelectionRightPublicBlob((sbyte*)p)));

            // The oversized selection is kept, so writing the left side then fails with
            // WRITE_TO_NOAH.
            Assert.Equal((int)MsgAndCodes.WRITE_TO_NOAH, modNoah.writeLeftData(0));
        }

        #endregion "Rules and error paths"
    }
}
