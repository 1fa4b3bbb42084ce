using System.ComponentModel;
using System.Windows.Forms;

namespace CustomerFirmwareUpdater
{
    /// <summary>
    /// A flat picture button: EnabledSet enables it from the designer, and ShowFocusRect says
    /// whether it draws the focus rectangle over its picture.
    /// </summary>
    public class MyButton : Button
    {
        [DefaultValue(true)]
        public bool EnabledSet
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        [DefaultValue(true)]
        public bool ShowFocusRect { get; set; } = true;

        protected override bool ShowFocusCues => ShowFocusRect && base.ShowFocusCues;
    }
}
