using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using bleInterface;
using MelriZa;
using WelsaTec;
using Xunit;

// Windows Forms under Mono runs only in the process's first AppDomain (xunit.runner.json).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace FirmwareUpdater.Tests
{
    /// <summary>
    /// One UI thread for all tests, with a message loop, as the program has.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// The program finds its files in its application base; here that is the test host's
        /// folder, so it is pointed at the folder that holds the program and its files.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ProgramFolder()
        {
            var setup = (AppDomainSetup)typeof(AppDomain).GetMethod("getSetup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(AppDomain.CurrentDomain, null);
            setup.ApplicationBase = System.IO.Path.GetDirectoryName(typeof(Ui).Assembly.Location) + System.IO.Path.DirectorySeparatorChar;
        }

        private static readonly Control host;

        static Ui()
        {
            // The thread must not touch this class's statics before this constructor ends.
            var ready = new ManualResetEventSlim();
            Control created = null;
            var thread = new Thread(() =>
            {
                created = new Control();
                created.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            host = created;
        }

        public static T Run<T>(Func<T> work)
        {
            return (T)host.Invoke(work);
        }

        public static void Run(Action work)
        {
            host.Invoke(work);
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.Now > until)
                    throw new TimeoutException("The UI did not get there.");
                Thread.Sleep(50);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        /// <summary>Starts the program's page sequence, as Program.Main does.</summary>
        public static appContextDevice Start()
        {
            return Run(() => new appContextDevice());
        }

        public static Form Page(appContextDevice app)
        {
            return Run(() => Field<Form>(app, "currForm"));
        }

        public static void Click(Form page, string button)
        {
            Run(() => Field<Button>(page, button).PerformClick());
        }

        /// <summary>
        /// Leaves the page without ending the test run; the update page lets its speaker go, as
        /// it does when it closes after an update.
        /// </summary>
        public static void Leave(Form page)
        {
            Run(() =>
            {
                if (page is Form_Update)
                    Field<BleTemplate>(page, "bleTemp").BleDevice?.Disconnect();
                Common.NextPage = PageIndex.FormGuide;
                page.Dispose();
            });
        }
    }
}
