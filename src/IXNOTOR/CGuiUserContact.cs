/*
 * Shows a contact card for a user, binding the user's fields and avatar into the panel. Opened
 * with no user, it shows the signed-in CUser's current user. Opened from a control, it uses the
 * CDataMonoUser on that control's parent row. The company label is hidden for users of
 * UserType.Part.
 */
using EVENTS;
using System.Collections.Generic;

namespace IXNOTOR
{
    public class CGuiUserContact : CGuiDialog
    {
        /// <summary>
        /// Found once in Init, and enabled or disabled for each user shown.
        /// </summary>
        private dfLabel companyField;
        private dfButton companyTitle;

        private void InitLocalization()
        {
            currentLanguage[goPanel.name] = Language.fr;

            ListDfButtons[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfButtons[goPanel.name]["CloseButton"] = LabelID.CLOSE;
            ListDfButtons[goPanel.name]["InformationTitle"] = LabelID.INFORMATIONSTITLE;

            ListDfButtons[goPanel.name]["CompanyTitle"] = LabelID.COMPANYTITLE;
            ListDfButtons[goPanel.name]["LastnameTitle"] = LabelID.LASTNAME;
            ListDfButtons[goPanel.name]["FirstnameTitle"] = LabelID.FIRSTNAME;
            ListDfButtons[goPanel.name]["EmailTitle"] = LabelID.EMAIL;

            ListDfLabels[goPanel.name] = new Dictionary<string, LabelID>();
            ListDfLabels[goPanel.name]["Title"] = LabelID.USERCONTACTSTITLE;
        }

        public override void Init()
        {
            InitLocalization();

            dfPanel userContactPanel = goPanel.GetComponent<dfPanel>();

            companyField = userContactPanel.Find<dfLabel>("Bind_company");
            companyTitle = userContactPanel.Find<dfButton>("CompanyTitle");
        }

        public override void DispatchEvent(GameEvent e)
        {
            if (e.target == typeof(CGuiUserContact).Name)
            {
                switch (e.gameEvent)
                {
                    case GameEventType.Open:
                        OpenUserContactPanel();
                        break;
                    case GameEventType.Close:
                        ClosePanel(null);
                        break;

                }
            }
        }

        /// <summary>
        /// Binds the fields by name, then sets the avatar sprite's URL straight from
        /// avatarfilename.
        /// </summary>
        private void bindUserContact(ref CDataUser userData, ref dfPanel userContactPanel)
        {
            CData.BindData<CDataUser>(userData, ref userContactPanel);

            /// Gestion Avatar
            userContactPanel.Find<dfWebSprite>("Bind_avatarfilename").URL = userData.avatarfilename;
        }

        public void OpenUserContactPanel()
        {
            // The cast picks the CDataUser overload, which then falls back to the current user.
            OpenUserContactPanel((CDataUser)null);
        }

        /// <summary>
        /// A parent row without CDataMonoUser does nothing.
        /// </summary>
        public void OpenUserContactPanel(dfControl control)
        {

            CDataMonoUser userMono = control.Parent.GetComponent<CDataMonoUser>();
            if (userMono != null) // From a user control
            {
                CDataUser userData = new CDataUser().Init<CDataMonoUser, CDataUser>(userMono);

                // The company field is toggled before opening, and again by the card for whichever
                // user it binds.
                if (userData.userType == UserType.Part)
                {

					companyField.enabled = false;

                }
                else
                {

					companyField.enabled = true;

                }
                OpenUserContactPanel(userData);

            }
        }

        public void OpenUserContactPanel(CDataUser userData)
        {
            // Binding happens only when OpenPanel returns true.
            if (OpenPanel())
            {
                dfPanel panel = goPanel.GetComponent<dfPanel>();

                if (userData == null)
                {
                    userData = CUser.Instance.CurrentUser;
                }
                // The company label is set again from the user actually bound, which may be the
                // current user.
                companyField.enabled = userData.userType != UserType.Part;

                bindUserContact(ref userData, ref panel);
            }
        }
    }
}
