/*
 * Drives the tool's main window from tests. Run gives each body its own STA thread, a fresh
 * temporary working directory and a shown FormMain. It cleans up every open form and the directory
 * afterwards and rethrows the body's exception on the caller's thread. Answering closes message
 * boxes from a WinForms timer while an action runs. Get and Call reach private fields, properties
 * and methods by name through reflection, and Gray and At write and read the raw pixels of an
 * Image between Lock and Unlock. The assembly attribute runs tests one at a time, since they share
 * the process-wide working directory and the form list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Image = Brilato.Core.ImageProcessing.Image;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageProcessingTool.Tests
{
    /// <summary>
    /// Runs a test body with a shown main window on its own STA thread in a fresh working
    /// directory, answers message boxes and reaches the window's private members.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// WinForms needs an STA thread. An exception thrown on that thread would not reach xunit,
        /// so it is caught, kept in error and rethrown after Join, wrapped with the original as
        /// inner exception.
        /// </summary>
        public static void Run(Action<FormMain, string> body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                string old = Environment.CurrentDirectory;
                string dir = Path.Combine(Path.GetTempPath(), "ipt041_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                Environment.CurrentDirectory = dir;
                try
                {
                    var form = new FormMain();
                    form.Show();
                    // Handles the messages queued by Show before the body starts working with the
                    // form.
                    Application.DoEvents();
                    body(form, dir);
                }
                catch (Exception ex) { error = ex; }
                finally
                {
                    // OpenForms is copied first because disposing a form removes it from that
                    // collection during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        f.Dispose();
                    // The working directory is restored before the delete, since the current
                    // directory cannot be removed; an IOException from files still held open
                    // leaves the directory behind without failing the test.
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
        /// Runs act while message boxes are closed; returns their texts.
        /// </summary>
        public static List<string> Answering(Action act)
        {
            var texts = new List<string>();
            // A WinForms timer ticks only through the message loop of this thread, so it fires
            // while act is pumping messages, for example inside a modal message box's loop.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "MessageBoxForm" && f.Visible)
                    {
                        // The text comes from the msgbox_text field when the form has one,
                        // otherwise from the form's caption.
                        texts.Add(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) as string ?? f.Text);
                        // Setting DialogResult on a modal form closes it, which returns control to
                        // the code that showed the box.
                        f.DialogResult = DialogResult.OK;
                    }
            };
            timer.Start();
            try { act(); }
            finally { timer.Dispose(); }
            return texts;
        }

        public static T Get<T>(object o, string name)
        {
            var type = o.GetType();
            // A field of that name wins over a property. If neither exists, GetProperty returns
            // null and the GetValue call throws.
            var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return (T)(field != null ? field.GetValue(o) : type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o));
        }

        public static object Call(object o, string name, params object[] args)
        {
            try
            {
                // Picks the first method with that name and argument count whose parameters accept
                // each argument, a null argument fitting any parameter; First throws when none
                // matches. A TargetInvocationException is unwrapped so the test sees the method's
                // own exception.
                return o.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                    .First(m => m.Name == name && m.GetParameters().Length == args.Length
                        && m.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(fits => fits)).Invoke(o, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static void Click(FormMain form, string menuItem)
        {
            Get<ToolStripItem>(form, menuItem).PerformClick();
            Application.DoEvents();
        }

        public static void SetText(FormMain form, string toolStripItem, string text)
        {
            Get<ToolStripItem>(form, toolStripItem).Text = text;
        }

        public static Image Current(FormMain form) => Get<Image>(form, "CurrentImage");

        public static List<Image> Images(FormMain form) => Get<List<Image>>(form, "images");

        public static void Add(FormMain form, Image image)
        {
            Call(form, "AddImage", image, FormMain.AddImageType.Simple);
        }

        /// <summary>
        /// An 8 bit gray image with the given value per pixel.
        /// </summary>
        public static unsafe Image Gray(int width, int height, Func<int, int, byte> value, string name = "gray")
        {
            // Rows are addressed through Stride, which can be larger than the width, and each
            // pixel takes one byte.
            var image = new Image(width, height, true, name);
            var data = image.Lock();
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    ((byte*)data.Scan0)[y * data.Stride + x] = value(x, y);
            image.Unlock(data);
            return image;
        }

        public static unsafe byte At(Image image, int x, int y)
        {
            var data = image.Lock();
            // A gray pixel is one byte and any other is four, so for a colour image this returns
            // the first byte of the pixel.
            try { return ((byte*)data.Scan0)[y * data.Stride + x * (image.IsGray ? 1 : 4)]; }
            finally { image.Unlock(data); }
        }
    }
}
