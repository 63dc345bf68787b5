/*
 * Base control for setup views. Its helpers set the accept and cancel buttons of the hosting form,
 * so the view must already be on a form.
 */
using System.Windows.Forms;

namespace NORVOVEX.CSP.Setup.Views
{
    public partial class View : UserControl
    {
        protected View() {
            InitializeComponent();
        }

        protected void SetAcceptButton(Button button) {
            ParentForm.AcceptButton = button;
        }

        protected void SetCancelButton(Button button) {
            ParentForm.CancelButton = button;
        }
    }
}
