using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using JalbeNix.ServiceRegistry;
using TS_Factory_Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TS_Factory_Settings.Tests
{
    /// <summary>
    /// Runs a test body on its own STA thread (so it gets its own service registry) in a fresh
    /// working directory, with the services and settings Program.Main registers, and answers the
    /// message boxes the tool shows.
    /// </summary>
    static class Ui
    {
        static Ui()
        {
            // The TubeScan folders (RENLATIXConfig, RENLATIXTemp, ...) lie under the "path"
            // argument, here the relative folder "base" of each test's working directory instead
            // of C:\.
            AuxiliaryFunctions.CommandLineParser.Arguments.Instance.AddArgument("path", 1);
            AuxiliaryFunctions.CommandLineParser.Arguments.Instance.EvaluateArguments(new[] { "/path", "base" });
            // The tool runs with its storage: the settings wait for it as in the program, not as in
            // a test without storage.
            ServiceExtensions.NoStorageSystem = false;
        }

        public static void Run(Action<string> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                string old = Environment.CurrentDirectory;
                string dir = Path.Combine(Path.GetTempPath(), "ts052_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Environment.CurrentDirectory = dir;
                try
                {
                    Program.RegisterServices(0);
                    body(dir);
                }
                catch (Exception ex) { error = ex; }
                finally
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        f.Dispose();
                    Environment.CurrentDirectory = old;
                    try { Directory.Delete(dir, true); } catch (IOException) { }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                throw new Exception("test body failed", error);
        }

        /// <summary>
        /// Runs act while message boxes are answered with answer; returns their texts.
        /// </summary>
        public static List<string> Answering(DialogResult answer, Action act)
        {
            var texts = new List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f.GetType().Name == "MessageBoxForm" && f.Visible)
                    {
                        texts.Add(MessageText(f));
                        f.DialogResult = answer;
                    }
                }
            };
            timer.Start();
            try { act(); }
            finally { timer.Dispose(); }
            return texts;
        }

        /// <summary>
        /// Runs act while the first visible form of the given type name is handled by handle.
        /// </summary>
        public static void Driving(string formType, Action<Form> handle, Action act)
        {
            bool done = false;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.GetType().Name == formType && x.Visible);
                if (f == null || done)
                    return;
                done = true;
                handle(f);
            };
            timer.Start();
            try { act(); }
            finally { timer.Dispose(); }
        }

        private static string MessageText(Form box)
        {
            FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field?.GetValue(box) as string ?? box.Text;
        }

        public static T Get<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            try
            {
                return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Brings the tab of a control to the front, as the user would before using it.
        /// </summary>
        public static T Show<T>(Form form, string name) where T : Control
        {
            T control = Find<T>(form, name);
            for (Control c = control; c != null; c = c.Parent)
            {
                if (c is TabPage page)
                    ((TabControl)page.Parent).SelectedTab = page;
            }
            Application.DoEvents();
            return control;
        }

        public static void Click(Form form, string name)
        {
            Show<Button>(form, name).PerformClick();
            Application.DoEvents();
        }

        public static frmMainForm ShowMainForm()
        {
            var form = new frmMainForm();
            form.Show();
            Application.DoEvents();
            // The tabs stay locked until a project number is entered.
            Find<TextBox>(form, "tbProjectNumber").Text = "123456789";
            return form;
        }
    }
}
