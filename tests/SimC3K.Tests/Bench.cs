using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObriRa.DALNOLOR.Simpati.Lib.Globals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K.Tests
{
    /// <summary>
    /// A Simpati installation (SIMPATI_HOME) and controllers (SIMPAC_DEVICES) in a fresh folder,
    /// as the README's example lays them out, and the chambers a test starts on them.
    /// </summary>
    internal sealed class Bench : IDisposable
    {
        public readonly string Home;
        public readonly string Devices;
        /// <summary>
        /// Every chamber that Start() created, so that Dispose can call SetExit on each and wait
        /// for its ExitDone.
        /// </summary>
        private readonly List<SimpatiChamber> _started = new List<SimpatiChamber>();

        public Bench()
        {
            // A GUID in "N" form (32 hex digits, no dashes) gives each bench its own root, so
            // files left by an earlier bench are never seen.
            var root = Path.Combine(Path.GetTempPath(), "simc3k-" + Guid.NewGuid().ToString("N"));
            Home = Path.Combine(root, "simpati");
            Devices = Path.Combine(root, "devices");
            // SYS, INIT and PROGPOOL are the folders SimpatiSys names; MEASURE and SIMPROG are the
            // ArchivePath and PrgPath that Chamber() writes.
            foreach (var folder in new[] { "SYS", "INIT", "PROGPOOL", "MEASURE", "SIMPROG" })
            {
                Directory.CreateDirectory(Path.Combine(Home, folder));
            }
            Directory.CreateDirectory(Devices);
            // Boxes are closed before the new folders are set, so a box left by the previous test
            // cannot be matched by this test's Answer().
            CloseMessageBoxes();
            // Environment variables are process-wide, which is why the assembly turns off parallel
            // tests. SimpatiSys recomputes its paths on each access, so the change takes effect at
            // once.
            Environment.SetEnvironmentVariable("SIMPATI_HOME", Home);
            Environment.SetEnvironmentVariable("SIMPAC_DEVICES", Devices);
            // Read by Installation.getAllPass and getExitMode; a missing or non-numeric value
            // would give 0 there.
            File.WriteAllText(InitFile("installation"), "AllPass=36863\nExitMode=0\n");
        }

        public string InitFile(string name) => Path.Combine(Home, "INIT", name);

        public string DeviceFile(string host, string path) => Path.Combine(Devices, host, "files", path);

        /// <summary>A chamber in Simpati (simpati.cNN) and in the address list.</summary>
        public void Chamber(int index, string host, string serial, params string[] values)
        {
            // Appended, so each call adds one entry to the address list that Start() reads, in
            // call order.
            File.AppendAllText(InitFile("simc3k.a01"), $"{host},2048,{serial},{index}\n");
            File.WriteAllLines(InitFile($"simpati.c{index:00}"), new[]
            {
                "Type=44444", "LName=Chamber A", $@"PrgPath={Home}\SIMPROG\", $@"ArchivePath={Home}\MEASURE\",
                "NumControllers=1", "Controller[1].Id=1", "Controller[1].LName=Temperature",
                "NumAnalogOuts=1", "AnalogOutput[1].Id=1", "NumAnalogIns=1", "NumAnalogInIntern=1", "AnalogInput[1].Id=1",
                "NumCounters=1", "Counter[1].Id=1", "NumDigitalOuts=2", "DigitalOutput[1].Id=1", "DigitalOutput[2].Id=2",
                "NumDigitalIns=3", "DigitalInput[1].Id=1", "DigitalInput[2].Id=2", "DigitalInput[3].Id=3",
                "NumErrorsExt=1", "Error[1].Id=7", "Error[1].Text=Door open", "PowerFailureTime=30", "PowerFailureDelta=2.5"
            }.Concat(values));
        }

        /// <summary>A controller whose counts fit the chamber that Chamber() writes.</summary>
        public void Device(string host, string serial, params string[] variables)
        {
            // Creating files\pac3000 also creates the device folder, which Connect needs to exist.
            Directory.CreateDirectory(DeviceFile(host, "pac3000"));
            // Each NAME=VALUE line answers an RTS READ. ReadHmiType sees 16#... as Dword,
            // TRUE/FALSE as Bool and 12.5 as Real. The *_NumAct counts of 1 fit the chamber's
            // counts.
            File.WriteAllLines(Path.Combine(Devices, host, "variables"), new[]
            {
                "HMI.ChbInfo.EquipmNo=" + serial, "HMI.ChbInfo.Name=Chamber A", "HMI.ChbInfo.SimServVer=1.2.0", "HMI.Version=40",
                "HMI.CV_NumAct=1", "HMI.SV_NumAct=1", "HMI.MV_NumAct=1", "HMI.CT_NumAct=1", "HMI.DO_NumAct=1", "HMI.DI_NumAct=1", "HMI.MS_NumAct=1",
                "HMI.ChbMode.EnWriteAcs=16#00000008", "HMI.ChbStatus.StartMode=16#00000001", "HMI.ChbMode.SimDrvAlive=FALSE",
                "HMI.Prog.Control=16#00000000", "HMI.Prog.Status=16#00000000", "CPUload=12.5"
            }.Concat(variables));
        }

        /// <summary>Simpati's tool in SYS, where the scan starts it.</summary>
        public void InstallWriter()
        {
            foreach (var file in new[] { "SimDeviceConfigurationWriter.exe", "SimDeviceConfigurationWriter.exe.config" })
            {
                // File.Copy without overwrite throws if the file is already in SYS, so call this
                // once per bench.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Home, "SYS", file));
            }
        }

        public static T OpenForm<T>() where T : Form
        {
            T form = null;
            // The assignment inside the condition leaves the found form in form. WaitFor fails the
            // test after 20 s.
            WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault()) != null && form.IsHandleCreated, typeof(T).Name);
            // An empty Invoke returns only once the form's thread pumps messages, so later Invoke
            // calls do not race the form's start.
            form.Invoke((Action)(() => { }));
            return form;
        }

        public static T OnWindow<T>(Control control, Func<T> read) => (T)control.Invoke(read);

        /// <summary>
        /// Changes Simpati's values while the driver runs, through the stand-in's own file, so
        /// that an edit cannot land on a file that the driver is just replacing.
        /// </summary>
        public void SetValues(int index, params string[] values) => Set(InitFile($"simpati.c{index:00}"), values);

        public void SetVariables(string host, params string[] variables) => Set(Path.Combine(Devices, host, "variables"), variables);

        private static void Set(string file, string[] lines)
        {
            foreach (var line in lines)
            {
                // Splits at the first '=', so a value may itself hold '='. A line without '='
                // makes Substring throw.
                StandIn.KeyValueFile.Of(file)[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            }
        }

        public string Variable(string host, string name) => Read(Path.Combine(Devices, host, "variables"), name);

        public string Value(int index, string key) => Read(InitFile($"simpati.c{index:00}"), key);

        /// <summary>
        /// Empty until the chamber writes its first report entry.
        /// </summary>
        public string Report(int index) => File.Exists(InitFile($"report.c{index:00}")) ? File.ReadAllText(InitFile($"report.c{index:00}")) : string.Empty;

        private static string Read(string file, string key)
        {
            // The last line for the key wins, and null is returned when there is none. The
            // trailing "=" keeps key "A" from matching "AB=".
            return File.ReadAllLines(file).Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1)).LastOrDefault();
        }

        /// <summary>Reads the address list and starts each chamber's communication, as FormSimC3K does.</summary>
        public SimpatiChamber Start(bool ignoreSerial = false, bool ignoreCounts = false, bool serialToName = false)
        {
            // InitPath comes from the SIMPATI_HOME set in the constructor, so this is the same
            // simc3k.a01 that Chamber() appended to.
            var chambers = new SimPacCollection(SimpatiSys.InitPath + "simc3k.a01", ignoreSerial, ignoreCounts, serialToName);
            var count = chambers.ReadAddressList(false);
            for (var i = 0; i < count; i++)
            {
                // Recorded before StartCommunication, so Dispose also ends a chamber whose start
                // threw.
                _started.Add(chambers.GetSimpatiChamber(i));
                chambers.GetSimpatiChamber(i).StartCommunication();
            }
            return chambers.GetSimpatiChamber(0);
        }

        public SimpatiChamber StartOnline()
        {
            var chamber = Start();
            WaitFor(() => chamber.CommunicationMode == SimpatiChamber.CommunicationModes.SimpacComSuccessfully, "online");
            // Looks only at chamber 1's report, for the fragment "tern mode", as the sign that the
            // first poll finished.
            WaitFor(() => Report(1).Contains("tern mode"), "first poll");
            return chamber;
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            // The condition is checked before any sleep, so a condition that is already true
            // returns at once. Assert.Fail throws, which ends the loop.
            while (!condition())
            {
                if (DateTime.UtcNow > end) Assert.Fail("Waited in vain for: " + what);
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Answers the next message box whose text holds the given text, as a user would, and
        /// gives its caption and text.
        /// </summary>
        public static Task<string> Answer(string text, DialogResult answer = DialogResult.OK, int seconds = 30)
        {
            // Polls on a pool thread, so call it before the step that opens the box and await it
            // afterwards.
            return Task.Run(() =>
            {
                var end = DateTime.UtcNow.AddSeconds(seconds);
                while (DateTime.UtcNow < end)
                {
                    var box = OpenMessageBoxes().FirstOrDefault(b => b.Text.Contains(text));
                    // FirstOrDefault on an empty list gives a tuple whose Form is null.
                    if (box.Form != null)
                    {
                        // Setting DialogResult on a modal form closes it; this is done on the
                        // box's own thread through Invoke.
                        box.Form.Invoke((Action)(() => box.Form.DialogResult = answer));
                        return box.Caption + "|" + box.Text;
                    }
                    Thread.Sleep(100);
                }
                // Faults the task; the test sees it only when it awaits the result.
                throw new TimeoutException("No message box with: " + text);
            });
        }

        /// <summary>
        /// Boxes left open by an earlier test: MessageBoxAutoClosing finds its box by the caption
        /// alone, and Mono's Application.Exit waits for forms of other threads.
        /// </summary>
        private static void CloseMessageBoxes()
        {
            foreach (var box in OpenMessageBoxes())
            {
                box.Form.Invoke((Action)(() => box.Form.DialogResult = DialogResult.OK));
            }
        }

        public static (Form Form, string Caption, string Text)[] OpenMessageBoxes()
        {
            try
            {
                // Reads the private msgbox_text field of Mono's MessageBoxForm by reflection.
                return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm")
                    .Select(f => (f, f.Text, (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)))
                    .ToArray();
            }
            catch (InvalidOperationException)
            {
                // Enumerating OpenForms while another thread opens or closes a form throws
                // InvalidOperationException. An empty answer lets polling callers try again.
                return new (Form, string, string)[0];
            }
        }

        /// <summary>Runs SimC3K's Main on a thread of its own, as the program starts.</summary>
        public static Task<int> RunMain(params string[] args)
        {
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            var result = new TaskCompletionSource<int>();
            var thread = new Thread(() =>
            {
                try
                {
                    // The arguments are wrapped in object[] so the string array is passed as
                    // Main's one parameter. The int is Main's exit code. An exception thrown in
                    // Main arrives wrapped in TargetInvocationException.
                    result.SetResult((int)main.Invoke(null, new object[] { args }));
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            // Windows Forms expects a single-threaded apartment thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // After 180 s the task faults unless Main has ended; TrySetException does nothing if
            // the result is already set. The thread itself keeps running.
            Task.Delay(180000).ContinueWith(t => result.TrySetException(new TimeoutException("Main did not end")));
            return result.Task;
        }

        /// <summary>
        /// Runs SimC3K in a process of its own, for the starts that call Application.Exit before
        /// their message loop: under Mono that leaves no window usable in the process.
        /// </summary>
        public static Process RunProgram(string arguments)
        {
            // The caller owns the returned Process and waits for it.
            return Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimC3K.exe"), arguments) { UseShellExecute = false });
        }

        /// <summary>Shows a window on a thread of its own and gives it once it is shown.</summary>
        public static T Show<T>(Func<T> create) where T : Form
        {
            T form = null;
            var shown = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                // The form is created on the new thread, so its handle and message loop belong to
                // that thread. Shown is hooked before Application.Run, which blocks until the form
                // closes.
                form = create();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Fails the test if the form is not shown within 20 s.
            Assert.True(shown.Wait(20000), "window shown");
            return form;
        }

        public static object Field(object owner, string name)
        {
            // Searches only the runtime type's own non-public instance fields; a private field of
            // a base class is not found.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            // Same lookup for non-public instance methods; an exception thrown inside the method
            // arrives wrapped in TargetInvocationException.
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        public void Dispose()
        {
            // All chambers are asked to exit first, then the bench waits up to 20 s for every one,
            // so they stop in parallel.
            foreach (var chamber in _started) chamber.SetExit();
            WaitFor(() => _started.All(c => c.ExitDone), "chambers ended");
            CloseMessageBoxes();
        }
    }
}
