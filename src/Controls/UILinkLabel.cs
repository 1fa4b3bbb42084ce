using System.ComponentModel;
using System.Windows.Forms;

namespace CustomerFirmwareUpdater
{
    /// <summary>
    /// A link label whose ShowFocusRect says whether it draws the focus rectangle.
    /// </summary>
    public class UILinkLabel : LinkLabel
    {
        [DefaultValue(true)]
        public bool ShowFocusRect { get; set; } = true;

        protected override bool ShowFocusCues => ShowFocusRect && base.ShowFocusCues;
    }
}
