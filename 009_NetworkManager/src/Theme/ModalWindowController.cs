using System.Collections.Generic;
using System.Windows.Forms;

namespace NetworkManager.Theme
{
    /// <summary>
    /// Closes the modal dialogs that are open, so that exiting or ending the session is not held
    /// up by one.
    /// </summary>
    public class ModalWindowController
    {
        private static ModalWindowController m_kInstance;

        public static ModalWindowController Instance
        {
            get
            {
                if (m_kInstance == null)
                {
                    m_kInstance = new ModalWindowController();
                }
                return m_kInstance;
            }
        }

        public void CloseModalWindows()
        {
            List<Form> kModal = new List<Form>();
            foreach (Form kForm in Application.OpenForms)
            {
                if (kForm.Modal)
                {
                    kModal.Add(kForm);
                }
            }
            // The newest dialog is closed first, since an older one may be its owner.
            for (int i = kModal.Count - 1; i >= 0; i--)
            {
                kModal[i].DialogResult = DialogResult.Cancel;
                kModal[i].Close();
            }
        }
    }
}
