// Test helper: runs a test on an STA thread with a message loop, as the program's UI thread,
// and answers the message boxes and dialogs the program shows, recording their text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

// The tests share the image folder named by DISK_IMAGES and the program's static state.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PrinoVex.Recovery.NTFSPartition.Tests
{
    internal static class Ui
    {
        /// <summary>Texts of the message boxes shown so far in this test.</summary>
        public static readonly List<string> Alerts = new List<string>();

        /// <summary>The button pressed on each message box.</summary>
        public static DialogResult Answer = DialogResult.OK;

        /// <summary>Typed into a dialog that asks for a key.</summary>
        public static string Key = "";

        public static void Run(Action body)
        {
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                Alerts.Clear();
                Answer = DialogResult.OK;
                System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer();
                watcher.Interval = 100;
                watcher.Tick += (s, e) => answerDialogs();
                watcher.Start();
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                watcher.Dispose();
                foreach (Form form in new List<Form>(openForms()))
                {
                    form.Dispose();
                }
                // A main window subscribes to these static events for the program's lifetime.
                foreach (Type type in new[] { typeof(PartitionData), typeof(Progress), typeof(ProgressDlg), typeof(NTFSFileManager) })
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                    {
                        if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                        {
                            field.SetValue(null, null);
                        }
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A test that does not end must not keep the test run alive after its time is up, nor
            // go on pumping the display's events while the next tests run.
            thread.IsBackground = true;
            thread.Start();
            if (!thread.Join(TimeSpan.FromMinutes(4)))
            {
                List<string> open = new List<string>();
                foreach (Form form in openForms())
                {
                    open.Add(form.GetType().Name);
                }
                thread.Abort();
                throw new TimeoutException("The test did not end; open windows: " + string.Join(", ", open) + ".");
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Pumps messages until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 120)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException("Waited in vain.");
                }
                Application.DoEvents();
            }
        }

        private static IEnumerable<Form> openForms()
        {
            List<Form> forms = new List<Form>();
            foreach (Form form in Application.OpenForms)
            {
                forms.Add(form);
            }
            return forms;
        }

        private static void answerDialogs()
        {
            foreach (Form form in openForms())
            {
                if (!form.Modal)
                {
                    continue;
                }
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    Alerts.Add((string)text.GetValue(form));
                    form.DialogResult = Answer;
                }
                else if (form.Controls.ContainsKey("keyBox"))
                {
                    form.Controls["keyBox"].Text = Key;
                    form.DialogResult = DialogResult.OK;
                }
            }
        }
    }
}
