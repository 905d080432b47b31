using System.Drawing;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using UserForm = AsyncClient.DataTypes.Full.UserForm;

namespace LordaRio.UI.UserForms
{
    /// <summary>
    /// Shows the dialogs the engine and the controller describe as a UserForm and returns the index of the control
    /// (button) the user chose.
    /// </summary>
    public class UGFormManager : System.Windows.Forms.Control
    {
        /// <summary>
        /// IdDialog of a message with a link (UGController.ConstructNdrForm).
        /// </summary>
        private const uint LinkDialogId = uint.MaxValue;

        /// <summary>
        /// IdDialog of the SQL engine's custom recovery settings.
        /// </summary>
        private const uint CustomSettingsDialogId = 2;

        private readonly Form _mainForm;

        public UGFormManager(Form mainForm)
        {
            _mainForm = mainForm;
        }

        /// <summary>
        /// The dialog shown now.
        /// </summary>
        public ActiveForm MActiveForm { get; set; }

        public int ShowForm(UserForm form, Icon icon, string caption, Icon bodyIcon, bool pauseUi, Icon pictureIcon)
        {
            using (var dialog = CreateForm(form, icon, caption, bodyIcon ?? pictureIcon))
            {
                MActiveForm = new ActiveForm(dialog);
                dialog.ShowDialog(_mainForm);
                MActiveForm = null;
                return dialog.ReturnValue >= 0 && dialog.ReturnValue < form.Controls.Count ? dialog.ReturnValue : GetDefaultButton(form);
            }
        }

        private static UGForm CreateForm(UserForm form, Icon icon, string caption, Icon bodyIcon)
        {
            if (form.IdDialog == LinkDialogId && form.Controls.Count > 2)
            {
                return new UGHyperLinkForm(form, icon, caption, false, bodyIcon);
            }
            if (form.IdDialog == CustomSettingsDialogId)
            {
                return new CustomSettingsForm(form, icon, caption);
            }
            return new UGYesNoForm(form, icon, caption, bodyIcon ?? SystemIcons.Information);
        }

        private static int GetDefaultButton(UserForm form)
        {
            var last = form.Controls.Count - 1;
            for (var i = 0; i < form.Controls.Count; i++)
            {
                if (form.Controls[i].Type == ControlType.TButton)
                {
                    last = i;
                    if (form.Controls[i].DefaultButton)
                    {
                        return i;
                    }
                }
            }
            return last;
        }

        /// <summary>
        /// The dialog on screen; the controller closes it (AllowClosing first) when the engine sends the next one.
        /// </summary>
        public class ActiveForm
        {
            private readonly UGForm _form;

            public ActiveForm(UGForm form)
            {
                _form = form;
            }

            public bool AllowClosing { get; set; }

            public void Close()
            {
                if (AllowClosing && !_form.IsDisposed)
                {
                    _form.Close();
                }
            }
        }
    }
}
