/*
 * Supplies translated captions, through Translator.TR, for the Cancel, Ok, No and Yes message-box
 * buttons, and leaves every other string id to the base localizer.
 */
using DevExpress.XtraEditors.Controls;

namespace NetworkManager.Utilities
{
    //------------------------------------------------
    internal class QUARALORLocalizer : Localizer
    {
        public override string GetLocalizedString(StringId id)
        {
            switch (id)
            {
                case StringId.XtraMessageBoxCancelButtonText:
                    return Translator.TR("Cancel");
                case StringId.XtraMessageBoxOkButtonText:
                    return Translator.TR("Ok");
                case StringId.XtraMessageBoxNoButtonText:
                    return Translator.TR("No");
                case StringId.XtraMessageBoxYesButtonText:
                    return Translator.TR("Yes");
                default:
                    // All other ids keep the library's default text.
                    return base.GetLocalizedString(id);
            }
        }

        public QUARALORLocalizer()
        {
        }
    }
}
