/*
 * Acts as the host of the ifsModNoah module for one run. It registers the two delegates that
 * IFSHandle invokes and fills NoahStandIn with a patient, a session and an audiogram action. It
 * then calls the modNoah entry points in order: initialize and exp_connect, then reading, writing
 * and checking fitting data, then exp_Disconnect and terminate. Show prints each return code,
 * named by MsgAndCodes when positive, and SetBlob gives the blob setters a temporary ANSI copy.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Himsa.Noah.Modules;
using ifsModNoah;
using Action = Himsa.Noah.Modules.Action;

namespace IfsHost
{
    /// <summary>
    /// Plays the IFS host's part: it loads the module, registers its callbacks and calls the
    /// entry points in the host's order, with a patient and an audiogram put into the Noah
    /// stand-in first.
    /// </summary>
    internal static unsafe class Program
    {
        /// <summary>
        /// IFSHandle calls these through DynamicInvoke and casts the callback's result to int, so
        /// the parameters and return type must match or the call throws.
        /// </summary>
        private delegate int CallBack(int code);
        private delegate void NotifyHandler(int eventCode, int actionId);

        private static void Show(string call, int code, object value = null)
        {
            // For example, code 2 prints as "2 (NOT_CONNECTED)", while 0 and -1 print without a
            // name. A value is appended only when it is not null.
            Console.WriteLine(call + ": " + code + (code > 0 ? " (" + (MsgAndCodes)code + ")" : "") + (value != null ? " -> " + value : ""));
        }

        /// <summary>
        /// The ANSI copy is null-terminated and is freed in finally even if the setter throws, so
        /// the setter must not keep the pointer after it returns.
        /// </summary>
        private static int SetBlob(Func<IntPtr, int> setter, string text)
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

        private static void Main()
        {
            // Registered before any module call, because CallBackHandler invokes its delegate
            // without a null check, while EventHandler skips one that is unset. Answering 1 allows
            // both questions: disconnect (code 1) and patient switch (code 2).
            IFSHandle.SetCallBackHandler(new CallBack(code =>
            {
                Console.WriteLine("host asked " + (code == 1 ? "may the module disconnect" : "may Noah switch the patient") + ": yes");
                return 1;
            }));
            IFSHandle.SetEventHandler(new NotifyHandler((eventCode, actionId) =>
                Console.WriteLine("host notified: " + (IFS_PVT_EVENT_HANDLER)eventCode + ", action " + actionId)));

            // The patient, session and audiogram go in before exp_connect so that there is a
            // current patient and audiogram to read.
            NoahStandIn.Start();
            Patient patient = NoahStandIn.AddPatient("Ada", "Lovelace", 2);
            Session session = NoahStandIn.AddSession(patient, DateTime.Today);
            Action audiogram = new Action { DataType = new DataType { Code = (short)DataTypeCodes.AUDIOGRAMMA, Format = 500 } };
            audiogram.SetPublicData(Encoding.UTF8.GetBytes("<Audiogram><Tone hz=\"1000\" left=\"35\" right=\"40\" /></Audiogram>"));
            NoahStandIn.AddAction(session, audiogram, DateTime.Now);
            NoahStandIn.SwitchPatient(patient);

            string text = "";
            int number = 0;
            Show("initialize", modNoah.initialize(3, 7));
            Show("exp_connect", modNoah.exp_connect());
            Show("check", modNoah.check());
            Show("getLaunchInfo", modNoah.getLaunchInfo());
            Show("getPatientName", modNoah.getPatientName(ref text), text);
            Show("getPatientGender", modNoah.getPatientGender(ref number), number);
            Show("GetLanguageId", modNoah.GetLanguageId(ref number), number);
            int audID = 0;
            // audID receives the audiogram's ID, which writeBothData and the Actions notification
            // below reuse.
            Show("GetLatestAudiogram", modNoah.GetLatestAudiogram(ref audID, ref text), audID + " " + text);

            string product = "Aria 312", model = "Aria 312 RIC";
            Show("setLeftProductNames", modNoah.setLeftProductNames(ref product, ref model));
            Show("setRightProductNames", modNoah.setRightProductNames(ref product, ref model));
            Show("setSelectionLeftPublicBlob", SetBlob(p => modNoah.setSelectionLeftPublicBlob((sbyte*)p), "<Selection side=\"left\" product=\"Aria 312\" />"));
            Show("setSelectionRightPublicBlob", SetBlob(p => modNoah.setSelectionRightPublicBlob((sbyte*)p), "<Selection side=\"right\" product=\"Aria 312\" />"));
            Show("setFittingLeftPrivateData", SetBlob(p => modNoah.setFittingLeftPrivateData((sbyte*)p), "gain=12;compression=2.1"));
            Show("setFittingRightPrivateData", SetBlob(p => modNoah.setFittingRightPrivateData((sbyte*)p), "gain=14;compression=2.4"));
            Show("writeBothData", modNoah.writeBothData(audID));

            int found = 0, refAud = 0, sides = -1;
            Show("CheckPatientDataFromLaunch", modNoah.CheckPatientDataFromLaunch(ref found, ref refAud, ref sides), "patient " + found + ", refAud " + refAud + ", sides " + sides);
            Show("getFittingLeftPrivateData", modNoah.getFittingLeftPrivateData(ref text), text);
            Show("getFittingRightPrivateData", modNoah.getFittingRightPrivateData(ref text), text);

            NoahStandIn.Notify(NotificationType.Actions, audID);
            // Switching the patient is the case that the callback's code 2 answers. The switch's
            // result is printed.
            Console.WriteLine("Noah switched the patient: " + NoahStandIn.SwitchPatient(NoahStandIn.AddPatient("Alan", "Turing", 1)));

            Show("exp_Disconnect", modNoah.exp_Disconnect());
            // getLastError gives the message of the exception behind the last -1 return.
            Show("getLastError", modNoah.getLastError(ref text), "\"" + text + "\"");
            Show("terminate", modNoah.terminate());
        }
    }
}
