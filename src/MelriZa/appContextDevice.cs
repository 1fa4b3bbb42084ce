/*
 * Drives the updater's page sequence as a Windows Forms application context: it sets the UI
 * culture, builds the four pages, shows the guide, and each time the current page closes it reads
 * Common.NextPage to pick the next page or end the process. Pages share state only through Common,
 * so a page must set NextPage before it closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WelsaTec;

namespace MelriZa
{
	class appContextDevice : ApplicationContext
    {
        /// <summary>
        /// Indexed by casting PageIndex to int, so the list order must match the enum's numeric
        /// values.
        /// </summary>
        protected List<Form> deviceForms;
        protected Form currForm;

        public appContextDevice() : base()
        {
            this.InitializeDevice();
        }

        public virtual void InitializeDevice()
        {
            try
            {
                CLocalize local = CLocalize.getInstance();
                // The culture is set before any form is constructed so that forms reading
                // localized strings get the chosen language; if this fails, a message is shown, no
                // form is created and the program ends.
                Thread.CurrentThread.CurrentUICulture = local.getCulture();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Process.GetCurrentProcess().Kill();
                return;
            }

            Common.updateInfo = new UpdateInfo();

            deviceForms = new List<Form>();
            deviceForms.Add(new WelsaTec.Form_Guide());
            deviceForms.Add(new WelsaTec.Form_Update());
            deviceForms.Add(new WelsaTec.Form_Success());
            deviceForms.Add(new WelsaTec.Form_Retry());
            Common.NextPage = PageIndex.FormGuide;

            currForm = deviceForms.ElementAt((int)Common.NextPage);
            currForm.Closed += new EventHandler(OnFormClosed);
            currForm.Show();
        }

        protected virtual Theme SetTheme()
        {
            return new Theme();
        }

        protected void OnFormClosed(System.Object sender, System.EventArgs e)
        {
            // The location is read before Dispose so the next page opens where the user left the
            // last one.
            var lastPos = currForm.Location;

            currForm.Dispose();

            // Any value from Close upward ends the process at once instead of showing another
            // page.
            if (Common.NextPage >= PageIndex.Close)
            {
                Process.GetCurrentProcess().Kill();
                return;
            }

            currForm = deviceForms.ElementAt((int)Common.NextPage);

            // A page shown earlier was disposed when it closed, so returning to it builds a new
            // instance; that instance is not stored back into the list, so each later visit builds
            // another.
            if (currForm.IsDisposed)
            {
                switch (Common.NextPage)
                {
                    case PageIndex.FormGuide:
                        {
                            currForm = new WelsaTec.Form_Guide();
                        }
                        break;
                    case PageIndex.FormUpdater:
                        {
                            currForm = new WelsaTec.Form_Update();

                        }
                        break;
                    case PageIndex.FormCongratulation:
                        {
                            currForm = new WelsaTec.Form_Success();
                        }
                        break;
                    case PageIndex.FormRetry:
                        {
                            currForm = new WelsaTec.Form_Retry();
                        }
                        break;
                    case PageIndex.Close:
                        {
                            currForm.Close();
                        }
                        break;
                }
            }
            if (currForm != null)
            {
                currForm.StartPosition = FormStartPosition.Manual;
                currForm.Closed += new EventHandler(OnFormClosed);
                currForm.Location = lastPos;
                currForm.Show();
            }
            else
                Process.GetCurrentProcess().Kill();
        }
    }
}
