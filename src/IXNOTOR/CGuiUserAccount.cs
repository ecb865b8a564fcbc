/*
 * Drives a set of user-account dialogs: a read-only account view, a profile editor (the NPSE
 * panel), a login and password editor (the LP panel), a chooser for new accounts, and premium and
 * basic sign-up forms. DispatchEvent routes events addressed to this class to open, close and
 * update methods. The update methods copy field values into the current user or a request object
 * and call a CUser method with a callback. Each callback checks CError under the same operation
 * name, then either opens an error panel or rebinds the main view and closes the sub-panel. Init
 * must run first, because it fills the localization tables and caches the company controls that
 * later opens toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using AndroidMediaBrowser;


namespace IXNOTOR
{
	/// <summary>
	/// Relies on members it inherits from CGuiDialog: goPanel as the main account panel, OpenPanel,
	/// ClosePanel, computeSizeAndPosition, guiError and the localization dictionaries.
	/// </summary>
	public class CGuiUserAccount : CGuiDialog
	{
		public FileBrowser fileBrowser;
		/// <summary>
		/// The five sub-panel objects are assigned outside this class. Init reads their names and
		/// components and deactivates them, so all five must be set before it runs.
		/// </summary>
		public GameObject goUserAccountNPSEPanel;
		public GameObject goUserAccountLPPanel;
		public GameObject goUserNewAccountPanel;
		public GameObject goUserNewPremiumAccountPanel;
	    public GameObject goUserNewBasicAccountPanel;
		
		/// <summary>
		/// Text buffer for the premium form's description text area drawn in OnGUI. It is reset to
		/// empty whenever the premium or basic form opens.
		/// </summary>
		private string tempEditedNewAccountInformation;
		
		/// <summary>
		/// Cached in Init and switched off in OpenUserAccountPanel for UserType.Part users, so
		/// those users do not see a company value.
		/// </summary>
		private dfLabel companyField;
		private dfButton companyTitle;
		
		/// <summary>
		/// Cached in Init and enabled or disabled together each time the profile editor opens,
		/// depending on the current user's type.
		/// </summary>
		private dfTextbox companyEditField;
		private dfButton companyEditTitle;
		
		/// <summary>
		/// Working copy of the profile description. It is seeded from CurrentUser.information when
		/// the editor opens, then read and rewritten by OnGUI on every GUI call while the editor is
		/// active.
		/// </summary>
		private string tempEditedAccountDescription;
		
	    /// <summary>
	    /// Sets each of the six panels to French and maps child control names to LabelID keys.
	    /// Button-type controls go in one table and label-type controls in the other. Both tables
	    /// are keyed by the panel GameObject's name, so two panels with the same name would share
	    /// one entry.
	    /// </summary>
	    private void InitLocalization() 
	    {
			currentLanguage[goPanel.name]=Language.fr;
			// Assigning a new dictionary replaces any earlier mapping for this panel. A second
			// Init therefore resets the mapping instead of adding to it.
			ListDfButtons[goPanel.name]=new Dictionary<string, LabelID>();
	        ListDfButtons[goPanel.name]["CloseButton"]=LabelID.CLOSE;
			ListDfButtons[goPanel.name]["EmailTitle"]=LabelID.EMAIL;
			ListDfButtons[goPanel.name]["LastnameTitle"]=LabelID.LASTNAME;
			ListDfButtons[goPanel.name]["PasswordTitle"]=LabelID.PASSWORD;
			ListDfButtons[goPanel.name]["LoginTitle"]=LabelID.IDENT;
			ListDfButtons[goPanel.name]["FirstnameTitle"]=LabelID.FIRSTNAME;
			ListDfButtons[goPanel.name]["CompanyTitle"]=LabelID.COMPANYTITLE;
			ListDfButtons[goPanel.name]["InformationTitle"]=LabelID.ABOUTMETITLE;
			ListDfLabels[goPanel.name]=new Dictionary<string, LabelID>();
			ListDfLabels[goPanel.name]["Title"]=LabelID.USERACCOUNTTITLE;
		
			currentLanguage[goUserAccountNPSEPanel.name]=Language.fr;
			ListDfButtons[goUserAccountNPSEPanel.name]=new Dictionary<string, LabelID>();
	        ListDfButtons[goUserAccountNPSEPanel.name]["CloseButton"]=LabelID.CLOSE;
	        ListDfButtons[goUserAccountNPSEPanel.name]["UpdateButton"]=LabelID.OK;
			ListDfButtons[goUserAccountNPSEPanel.name]["DescriptionTitle"]=LabelID.ABOUTMETITLE;
			ListDfButtons[goUserAccountNPSEPanel.name]["FirstnameTitle"]=LabelID.FIRSTNAME;
			ListDfButtons[goUserAccountNPSEPanel.name]["CompanyTitle"]=LabelID.COMPANYTITLE;
			ListDfButtons[goUserAccountNPSEPanel.name]["LastnameTitle"]=LabelID.LASTNAME;
			ListDfButtons[goUserAccountNPSEPanel.name]["EmailTitle"]=LabelID.EMAIL;
			ListDfLabels[goUserAccountNPSEPanel.name]=new Dictionary<string, LabelID>();
			ListDfLabels[goUserAccountNPSEPanel.name]["Title"]=LabelID.MYINFORMATION;
		
			currentLanguage[goUserAccountLPPanel.name]=Language.fr;
			ListDfButtons[goUserAccountLPPanel.name]=new Dictionary<string, LabelID>();
	        ListDfButtons[goUserAccountLPPanel.name]["CloseButton"]=LabelID.CLOSE;
	        ListDfButtons[goUserAccountLPPanel.name]["UpdateButton"]=LabelID.OK;
			ListDfButtons[goUserAccountLPPanel.name]["ConfNewPasswordTitle"]=LabelID.CONFNEWPASSWORDTITLE;
			ListDfButtons[goUserAccountLPPanel.name]["LoginTitle"]=LabelID.LOGIN;
			ListDfButtons[goUserAccountLPPanel.name]["PasswordTitle"]=LabelID.PASSWORD;
			ListDfButtons[goUserAccountLPPanel.name]["NewPasswordTitle"]=LabelID.NEWPASSWORDTITLE;
			ListDfLabels[goUserAccountLPPanel.name]=new Dictionary<string, LabelID>();
			ListDfLabels[goUserAccountLPPanel.name]["Title"]=LabelID.MYLOGININFORMATION;
		
			currentLanguage[goUserNewAccountPanel.name]=Language.fr;
			ListDfButtons[goUserNewAccountPanel.name]=new Dictionary<string, LabelID>();
	        ListDfButtons[goUserNewAccountPanel.name]["CancelButton"]=LabelID.CANCEL;
			ListDfButtons[goUserNewAccountPanel.name]["BasicButton"]=LabelID.BASICBUTTON;
			ListDfButtons[goUserNewAccountPanel.name]["PremiumButton"]=LabelID.PREMIUMBUTTON;
			ListDfLabels[goUserNewAccountPanel.name]=new Dictionary<string, LabelID>();
			ListDfLabels[goUserNewAccountPanel.name]["Title"]=LabelID.SUBSCRIBE;
			ListDfLabels[goUserNewAccountPanel.name]["BasicLabel"]=LabelID.BASICINFOS;
			ListDfLabels[goUserNewAccountPanel.name]["PremiumLabel"]=LabelID.PREMIUMINFOS;
			
			currentLanguage[goUserNewPremiumAccountPanel.name]=Language.fr;
			ListDfButtons[goUserNewPremiumAccountPanel.name]=new Dictionary<string, LabelID>();
	        ListDfButtons[goUserNewPremiumAccountPanel.name]["CloseButton"]=LabelID.CLOSE;
	        ListDfButtons[goUserNewPremiumAccountPanel.name]["UpdateButton"]=LabelID.SEND;
			ListDfButtons[goUserNewPremiumAccountPanel.name]["EmailTitle"]=LabelID.EMAIL;
			ListDfButtons[goUserNewPremiumAccountPanel.name]["CompanyTitle"]=LabelID.COMPANYTITLE;
			ListDfButtons[goUserNewPremiumAccountPanel.name]["EmailConfirmTitle"]=LabelID.CONFEMAILTITLE;
			ListDfButtons[goUserNewPremiumAccountPanel.name]["FirstnameTitle"]=LabelID.FIRSTNAME;
			ListDfButtons[goUserNewPremiumAccountPanel.name]["DescriptionTitle"]=LabelID.DESCRIPTION;
			ListDfButtons[goUserNewPremiumAccountPanel.name]["LastnameTitle"]=LabelID.LASTNAME;
			ListDfLabels[goUserNewPremiumAccountPanel.name]=new Dictionary<string, LabelID>();
			ListDfLabels[goUserNewPremiumAccountPanel.name]["Title"]=LabelID.MYINFORMATION;
			
			currentLanguage[goUserNewBasicAccountPanel.name]=Language.fr;
			ListDfButtons[goUserNewBasicAccountPanel.name]=new Dictionary<string, LabelID>();
	        ListDfButtons[goUserNewBasicAccountPanel.name]["CloseButton"]=LabelID.CLOSE;
	        ListDfButtons[goUserNewBasicAccountPanel.name]["UpdateButton"]=LabelID.SEND;
			ListDfButtons[goUserNewBasicAccountPanel.name]["PasswordConfirmTitle"]=LabelID.CONFPASSWORDTITLE;
			ListDfButtons[goUserNewBasicAccountPanel.name]["EmailTitle"]=LabelID.EMAIL;
			ListDfButtons[goUserNewBasicAccountPanel.name]["FirstnameTitle"]=LabelID.FIRSTNAME;
			ListDfButtons[goUserNewBasicAccountPanel.name]["LoginTitle"]=LabelID.IDENT;
			ListDfButtons[goUserNewBasicAccountPanel.name]["EmailConfirmTitle"]=LabelID.CONFEMAILTITLE;
			ListDfButtons[goUserNewBasicAccountPanel.name]["LastnameTitle"]=LabelID.LASTNAME;
			ListDfButtons[goUserNewBasicAccountPanel.name]["PasswordTitle"]=LabelID.PASSWORD;
			ListDfLabels[goUserNewBasicAccountPanel.name]=new Dictionary<string, LabelID>();
			ListDfLabels[goUserNewBasicAccountPanel.name]["Title"]=LabelID.MYINFORMATION;
	    	
	    }
		
		/// <summary>
		/// Localization runs before anything else. The company controls are then looked up on the
		/// main panel and the profile editor, and each sub-panel is hidden and given a layout
		/// handler.
		/// </summary>
		public override void Init()
	    {
			InitLocalization();
			//------------------------------------------------------------------------------------
			// UserAccount
			//------------------------------------------------------------------------------------
			dfPanel userAccountPanel = goPanel.GetComponent<dfPanel>();
			// These lookups happen before the sub-panels are deactivated further down.
			companyField=userAccountPanel.Find<dfLabel>("Bind_company");
			companyTitle=userAccountPanel.Find<dfButton>("CompanyTitle");
			
			//------------------------------------------------------------------------------------
			// UserAccountNPSEPanel
			//------------------------------------------------------------------------------------
			dfPanel userAccountNPSEPanel = goUserAccountNPSEPanel.GetComponent<dfPanel>();
			companyEditField=userAccountNPSEPanel.Find<dfTextbox>("BindEdit_company");
			companyEditTitle=userAccountNPSEPanel.Find<dfButton>("CompanyTitle");
			
			goUserAccountNPSEPanel.SetActive(false);
			// Each sub-panel adds its own anonymous handler that recomputes its size and position
			// when orientation changes. Anonymous delegates cannot be removed later, so every call
			// to Init adds another set of handlers.
			CGuiCameraHelper.Instance.OnOrientationChanged+=
				delegate() {
					computeSizeAndPosition(goUserAccountNPSEPanel);
				};
			
			//------------------------------------------------------------------------------------
			// UserAccountLPPanel
			//------------------------------------------------------------------------------------
			goUserAccountLPPanel.SetActive(false);
			CGuiCameraHelper.Instance.OnOrientationChanged+=
				delegate() {
					computeSizeAndPosition(goUserAccountLPPanel);
				};
			
			//------------------------------------------------------------------------------------
			// UserNewAccountPanel
			//------------------------------------------------------------------------------------
			goUserNewAccountPanel.SetActive(false);
			CGuiCameraHelper.Instance.OnOrientationChanged+=
				delegate() {
					computeSizeAndPosition(goUserNewAccountPanel);
				};
			
			//------------------------------------------------------------------------------------
			// UserNewPremiumAccountPanel
			//------------------------------------------------------------------------------------
			goUserNewPremiumAccountPanel.SetActive(false);
			CGuiCameraHelper.Instance.OnOrientationChanged+=
				delegate() {
					computeSizeAndPosition(goUserNewPremiumAccountPanel);
				};
			
			//------------------------------------------------------------------------------------
			// UserNewBasicAccountPanel
			//------------------------------------------------------------------------------------
			goUserNewBasicAccountPanel.SetActive(false);
			CGuiCameraHelper.Instance.OnOrientationChanged+=
				delegate() {
					computeSizeAndPosition(goUserNewBasicAccountPanel);
				};
		}
		
		/// <summary>
		/// Acts only on events whose target equals this object's runtime type name; any other event
		/// is ignored. Event types with no case below fall through without effect.
		/// </summary>
		public override void DispatchEvent(EVENTS.GameEvent e)
	    {
	        if (e.target == this.GetType().Name)
	        {
	            switch (e.gameEvent)
	            {
	            // Open shows the main read-only account panel. Close hides that same main panel.
	            case EVENTS.GameEventType.Open:
                        OpenUserAccountPanel();
	                    break;
			    case EVENTS.GameEventType.Close:
					ClosePanel();
					break;
				case EVENTS.GameEventType.OpenUserAccountNPSE:
					OpenUserAccountNPSEPanel();
					break;
				case EVENTS.GameEventType.CloseUserAccountNPSE:
					CloseUserAccountNPSEPanel();
					break;
				case EVENTS.GameEventType.UpdateUserAccountNPSE:
					UpdateUserAccountNPSE();
					break;
				case EVENTS.GameEventType.OpenUserAccountLPPanel:
					OpenUserAccountLPPanel();
					break;
				case EVENTS.GameEventType.CloseUserAccountLPPanel:
					CloseUserAccountLPPanel();
					break;
				case EVENTS.GameEventType.UpdateUserAccountLP:
					UpdateUserAccountLP();
					break;
				// This event opens the chooser directly through OpenPanel, which neither clears
				// any fields nor calls the public OpenUserNewAccountPanel method.
				case EVENTS.GameEventType.OpenUserNewAccountPanel:
					OpenPanel(goUserNewAccountPanel);
					break;
				case EVENTS.GameEventType.CloseUserNewAccountPanel:
					CloseUserNewAccountPanel();
					break;
				case EVENTS.GameEventType.UpdateUserNewAccount:
					UpdateUserNewAccount();
					break;
				case EVENTS.GameEventType.EditAvatar:
					EditAvatar();
					break;
				case EVENTS.GameEventType.OpenUserNewPremiumAccountPanel:
					OpenUserNewPremiumAccountPanel();
					break;
				case EVENTS.GameEventType.CloseUserNewPremiumAccountPanel:
					CloseUserNewPremiumAccountPanel();
					break;
				case EVENTS.GameEventType.OpenUserNewBasicAccountPanel:
					OpenUserNewBasicAccountPanel();
					break;
				case EVENTS.GameEventType.CloseUserNewBasicAccountPanel:
					CloseUserNewBasicAccountPanel();
					break;
				}
			}
		}
		
		/// <summary>
		/// Edit mode binds the user into the editable BindEdit_ fields. View mode binds the
		/// read-only Bind_ fields, masks the password and also sets the avatar URL. In view mode
		/// the avatar update button is enabled only when ownermode is true.
		/// </summary>
		private void bindUserAccount(ref CDataUser userData, ref dfPanel userAccountPanel, bool editmode,bool ownermode)
		{
			// Only OpenUserAccountNPSEPanel passes editmode true. The view-mode callers all pass
			// ownermode true, so the avatar button stays enabled whenever they rebind.
			if (editmode)
			{
				CData.BindEditData<CDataUser>(userData,ref userAccountPanel);
			}
			else
			{
				CData.BindData<CDataUser>(userData,ref userAccountPanel);
				// A fixed mask is shown in place of the password, so the account panel never
				// displays the real password and the user's own stays as it is.
				userAccountPanel.Find<dfLabel>("Bind_password").Text="***********";
				userAccountPanel.Find<dfWebSprite>("Bind_avatarfilename").URL=userData.avatarfilename;
				userAccountPanel.Find<dfSprite>("UpdateAvatar").enabled=ownermode;
			}
		}
			
		/// <summary>
		/// Setup runs only when OpenPanel reports that it opened the panel.
		/// </summary>
		public void OpenUserAccountNPSEPanel(){
				if (OpenPanel(goUserAccountNPSEPanel)){
					dfPanel userAccountNPSEPanel=goUserAccountNPSEPanel.GetComponent<dfPanel>();
					
					CDataUser currentUser=CUser.Instance.CurrentUser;					
					// The description buffer is filled before binding, so the OnGUI text area
					// starts with the stored description rather than stale text.
					tempEditedAccountDescription=currentUser.information;
					// Part users get the company textbox and its title disabled. All other user
					// types have both re-enabled, which undoes any earlier disabling.
					if (currentUser.userType==UserType.Part){
						companyEditField.enabled=false;
						companyEditTitle.enabled=false;
					}else{
						companyEditField.enabled=true;
						companyEditTitle.enabled=true;
					}
					
					bindUserAccount(ref currentUser,ref userAccountNPSEPanel,true,true);
				}
		}
		
		void CloseUserAccountNPSEPanel(){
			ClosePanel(goUserAccountNPSEPanel);
		}
		
		/// <summary>
		/// Writes the editor's fields back into CurrentUser, with the panel passed first in this
		/// overload, then sends that same object to updateUserProfile. The local user is therefore
		/// already changed before the server answers.
		/// </summary>
		public void UpdateUserAccountNPSE()
		{
			dfPanel userAccountPanel=goUserAccountNPSEPanel.GetComponent<dfPanel>();
			CData.BindEditData<CDataUser>(ref userAccountPanel,CUser.Instance.CurrentUser);
			CUser.Instance.updateUserProfile(CUser.Instance.CurrentUser,UpdateUserAccountNPSEDelegate);
		}
		
		/// <summary>
		/// The payload j is not read. Success is judged only through CError under the key
		/// updateUserProfile. On success the main panel is rebound in view mode so it shows the new
		/// values, and the editor closes. On error the editor stays open with its contents.
		/// </summary>
		public void UpdateUserAccountNPSEDelegate(Dictionary<string,object> j){
			if (CError.Instance.IsError("updateUserProfile")){
				IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("updateUserProfile");
			}else{
				dfPanel userAccountPanel=goPanel.GetComponent<dfPanel>();
				CDataUser currentUser=CUser.Instance.CurrentUser;		
				bindUserAccount(ref currentUser,ref userAccountPanel,false,true);
				
				ClosePanel(goUserAccountNPSEPanel);
			}
		}
		
		/// <summary>
		/// Unity may call OnGUI several times per frame. On each call the IMGUI text area is drawn
		/// over the description textbox's screen rectangle, and its text is copied into that
		/// textbox so later binding reads the typed value. The profile editor takes priority if
		/// both panels are active.
		/// </summary>
		void OnGUI(){
			if (goUserAccountNPSEPanel.activeInHierarchy){
					dfPanel userAccountNPSEPanel=goUserAccountNPSEPanel.GetComponent<dfPanel>();
					
					dfTextbox information=userAccountNPSEPanel.Find<dfTextbox>("BindEdit_information");
					tempEditedAccountDescription=GUI.TextArea(information.GetScreenRect(),tempEditedAccountDescription);
					information.Text=tempEditedAccountDescription;
			}else
			if (goUserNewPremiumAccountPanel.activeInHierarchy)
			{

                // GameObject.Find returns only active objects. The premium form's text area is
                // therefore skipped while an error or information message panel is showing, so it
                // is not drawn over them.
                if ((GameObject.Find("ErrorPanel") == null) &&
                    (GameObject.Find("InformationMessagePanel") == null))
                {
                    OnGUIUserNewPremiumAccount();
                }
			}
		}
			
		/// <summary>
		/// Each open pre-fills the current login and clears all three password boxes, so no earlier
		/// password entry survives between openings.
		/// </summary>
		public void OpenUserAccountLPPanel(){
				if (OpenPanel(goUserAccountLPPanel)){
					dfPanel userAccountLPPanel=goUserAccountLPPanel.GetComponent<dfPanel>();
					CDataUser currentUser=CUser.Instance.CurrentUser;					
					userAccountLPPanel.Find<dfTextbox>("BindEdit_login").Text=currentUser.login;
					userAccountLPPanel.Find<dfTextbox>("BindEdit_oldpassword").Text=string.Empty;
					userAccountLPPanel.Find<dfTextbox>("BindEdit_newpassword").Text=string.Empty;
					userAccountLPPanel.Find<dfTextbox>("BindEdit_confnewpassword").Text=string.Empty;
				}
		}
		
		void CloseUserAccountLPPanel(){
			ClosePanel(goUserAccountLPPanel);
		}
		
		/// <summary>
		/// All four raw strings go to updateLoginPassword. No comparison of the new password with
		/// its confirmation happens in this method.
		/// </summary>
		public void UpdateUserAccountLP()
		{
			dfPanel userAccountLPPanel=goUserAccountLPPanel.GetComponent<dfPanel>();
			string login=userAccountLPPanel.Find<dfTextbox>("BindEdit_login").Text;
			string oldpassword=userAccountLPPanel.Find<dfTextbox>("BindEdit_oldpassword").Text;
			string newpassword=userAccountLPPanel.Find<dfTextbox>("BindEdit_newpassword").Text;
			string confnewpassword=userAccountLPPanel.Find<dfTextbox>("BindEdit_confnewpassword").Text;
			CUser.Instance.updateLoginPassword(login,oldpassword,newpassword,confnewpassword,UpdateUserAccountLPDelegate);
		}
		
		/// <summary>
		/// On success the local login is taken from the textbox. The password changes only when the
		/// new-password box is non-empty: a blank entry keeps the stored password. The pair is then
		/// saved with SetUserPref and the main view is rebound.
		/// </summary>
		public void UpdateUserAccountLPDelegate(Dictionary<string,object> j){
			if (CError.Instance.IsError("updateLoginPassword")){
				IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("updateLoginPassword");
			}else{
				dfPanel userAccountLPPanel=goUserAccountLPPanel.GetComponent<dfPanel>();
				dfPanel userAccountPanel=goPanel.GetComponent<dfPanel>();
				
				CUser.Instance.CurrentUser.login=userAccountLPPanel.Find<dfTextbox>("BindEdit_login").Text;
				string newpassword=userAccountLPPanel.Find<dfTextbox>("BindEdit_newpassword").Text;
				if (newpassword!=string.Empty){
					CUser.Instance.CurrentUser.password=newpassword;
				}
				
				//Update user's account login information				
				CUser.Instance.SetUserPref(CUser.Instance.CurrentUser.login,CUser.Instance.CurrentUser.password);
				
				CDataUser currentUser=CUser.Instance.CurrentUser;				
				bindUserAccount(ref currentUser,ref userAccountPanel,false,true);
				ClosePanel(goUserAccountLPPanel);
			}
		}
		
		/// <summary>
		/// Opens the image picker. A picked image is loaded in a coroutine that resizes and uploads
		/// it. The cancel handler does nothing, so cancelling leaves the avatar unchanged.
		/// </summary>
		public void EditAvatar() {
				// Reset is called before the handlers are added on every call, ahead of Pick.
				ImageBrowser.Reset();
				ImageBrowser.OnPicked+=
					delegate(Image image) {
						StartCoroutine(LoadAvatarTexture(image));
					};
				ImageBrowser.OnPickCanceled+=
					delegate() {
					};
				ImageBrowser.Pick();
		}
		
		/// <summary>
		/// Sends a file-path upload only for a non-null, non-empty path. Otherwise it returns
		/// without a request or callback.
		/// </summary>
		void UploadAvatar(string pathToFile){
			if ((pathToFile!=null) && (pathToFile!=String.Empty)){
				CUser.Instance.updateUserProfileAvatar(CUser.Instance.CurrentUser.userprofile_doi,pathToFile,UploadAvatarDelegate);
			}
		}
		
		/// <summary>
		/// The waiting panel is closed first, whatever the outcome, because LoadAvatarTexture
		/// opened it before uploading. Unlike the other callbacks, this one reports errors through
		/// the inherited guiError.
		/// </summary>
		void UploadAvatarDelegate(Dictionary<string,object> j){
			Globals.waiting.ClosePanel();
			
			if (CError.Instance.IsError("updateUserProfileAvatar")){
				guiError.OpenErrorPanel("updateUserProfileAvatar");			
			}else{
				// Turns JSON-escaped slashes into plain ones, so a value such as a\/b.png becomes
				// a/b.png before it is used as a URL.
				string thumbavatarfilename=j["thumbavatarfilename"].ToString().Replace("\\/","/");
				// The same thumbnail path is stored as both the avatar and the thumbnail file
				// name. It is also pushed straight to the main panel's avatar sprite without a
				// full rebind.
				CUser.Instance.CurrentUser.avatarfilename=thumbavatarfilename;
				CUser.Instance.CurrentUser.thumbavatarfilename=thumbavatarfilename;
	
				dfPanel userAccountPanel=goPanel.GetComponent<dfPanel>();
				userAccountPanel.Find<dfWebSprite>("Bind_avatarfilename").URL=thumbavatarfilename;
			}
		}
		
		/// <summary>
		/// Waits for the picked image's texture to load before checking it. A null texture shows an
		/// error without opening the waiting panel, so no upload callback is needed to close one.
		/// </summary>
		IEnumerator LoadAvatarTexture(Image image) {
			yield return StartCoroutine(image.LoadTexture());
			
			if (image.Texture!=null){
				// The waiting panel opened here stays up until UploadAvatarDelegate closes it.
				Globals.waiting.SetWaitingMessage(CMessage.getMessage(MessageID.MESS_loadinginprogress)).OpenPanel();
				
				//select size according to maximum size
				CTextureScale.Bilinear(image.Texture,300,300);
				
				//Update user's information
				byte[] imageData=image.Texture.EncodeToPNG();
				// The texture is scaled in place with CTextureScale.Bilinear(300, 300), encoded as
				// PNG, and uploaded as raw bytes. The same callback then handles the result as in
				// the path-based upload.
				CUser.Instance.updateUserProfileAvatar(imageData,UploadAvatarDelegate);				
			}else{
				guiError.DisplayError("ERROR_invalid_imageselected");				
			}
		}

		/// <summary>
		/// Shows the main panel in view mode for the current user. The company label is hidden for
		/// Part users and shown for all others before binding.
		/// </summary>
		public void OpenUserAccountPanel(){
			if (OpenPanel()){
				dfPanel userAccountPanel=goPanel.GetComponent<dfPanel>();
				CDataUser currentUser=CUser.Instance.CurrentUser;
				if (currentUser.userType==UserType.Part){
					companyField.enabled=false;
				}else{
					companyField.enabled=true;
				}
				bindUserAccount(ref currentUser,ref userAccountPanel,false,true);
			}
		}
		
		/// <summary>
		/// Goes straight to the basic form and skips the chooser. The OpenUserNewAccountPanel event
		/// in DispatchEvent opens the chooser instead.
		/// </summary>
		public void OpenUserNewAccountPanel(){
			OpenUserNewBasicAccountPanel();				
		}
		
		public void CloseUserNewAccountPanel(){
			ClosePanel(goUserNewAccountPanel);
		}
		
		//
		// premium
		//
		
		public void OpenUserNewPremiumAccountPanel(){
			// Clears every premium field. The buffer is reset as well: OnGUI copies the buffer
			// into the description textbox on each call, so clearing only the textbox would bring
			// the old text back.
			if (OpenPanel(goUserNewPremiumAccountPanel)){
				dfPanel userNewPremiumAccountPanel=goUserNewPremiumAccountPanel.GetComponent<dfPanel>();
				userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_company").Text=string.Empty;
				userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_email").Text=string.Empty;
				userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_confemail").Text=string.Empty;
				userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_firstname").Text=string.Empty;				
				userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_information").Text=string.Empty;				
				userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_lastname").Text=string.Empty;		
				tempEditedNewAccountInformation=string.Empty;
			}
		}
		
		void CloseUserNewPremiumAccountPanel(){
			ClosePanel(goUserNewPremiumAccountPanel);
		}
		
		//
		// basic
		//
		public void OpenUserNewBasicAccountPanel(){
			// Clears every basic-form field, including both password boxes, each time the form
			// opens.
			if (OpenPanel(goUserNewBasicAccountPanel)){
				dfPanel userNewBasicAccountPanel=goUserNewBasicAccountPanel.GetComponent<dfPanel>();
				userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_email").Text=string.Empty;
				userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_confemail").Text=string.Empty;
				userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_firstname").Text=string.Empty;
				userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_lastname").Text=string.Empty;
				userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_login").Text=string.Empty;
				userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_password").Text=string.Empty;
				userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_confpassword").Text=string.Empty;
				// The shared description buffer is reset here too, so a later premium form also
				// starts empty.
				tempEditedNewAccountInformation=string.Empty;
			}
		}
		
		public void CloseUserNewBasicAccountPanel(){
			ClosePanel(goUserNewBasicAccountPanel);
		}
		
		/// <summary>
		/// Builds the request from whichever form is active, checking the premium form first.
		/// Premium requests send empty login and password values with flagpro true. Basic requests
		/// send an empty company with flagpro false and leave information unset.
		/// </summary>
		void UpdateUserNewAccount()
		{
			CDataUserRequest userRequestData=new CDataUserRequest();
			if (goUserNewPremiumAccountPanel.activeInHierarchy)
			{
					dfPanel userNewPremiumAccountPanel=goUserNewPremiumAccountPanel.GetComponent<dfPanel>();
					userRequestData.login=string.Empty;
					userRequestData.password=string.Empty;
					userRequestData.confpassword=string.Empty;
					userRequestData.firstname=userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_firstname").Text;
					userRequestData.lastname=userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_lastname").Text;
					userRequestData.email=userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_email").Text;
					userRequestData.confemail=userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_confemail").Text;
					userRequestData.company=userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_company").Text;
					userRequestData.information=userNewPremiumAccountPanel.Find<dfTextbox>("BindEdit_information").Text;

					userRequestData.flagpro=true;
			}else
			if (goUserNewBasicAccountPanel.activeInHierarchy)
			{
					dfPanel userNewBasicAccountPanel=goUserNewBasicAccountPanel.GetComponent<dfPanel>();
					userRequestData.login=userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_login").Text;
					userRequestData.password=userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_password").Text;
					userRequestData.confpassword=userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_confpassword").Text;
					userRequestData.firstname=userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_firstname").Text;
					userRequestData.lastname=userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_lastname").Text;
					userRequestData.email=userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_email").Text;
					userRequestData.confemail=userNewBasicAccountPanel.Find<dfTextbox>("BindEdit_confemail").Text;
					userRequestData.company=string.Empty;
			
					userRequestData.flagpro=false;
			}

			CUser.Instance.createSubscriptionRequest(userRequestData,UpdateUserNewAccountDelegate);
		}
		
		/// <summary>
		/// The chooser is closed first. Which form is still active then selects the thank-you
		/// message, and the form is closed only after that check, so the message matches the form
		/// that was sent. On error every panel stays open.
		/// </summary>
		public void UpdateUserNewAccountDelegate(Dictionary<string,object> j){
			if (CError.Instance.IsError("createSubscriptionRequest")){
				IxnoTor.Instance.GetComponent<CGuiError>().OpenErrorPanel("createSubscriptionRequest");	
			}else{
				
				ClosePanel(goUserNewAccountPanel);
				
				if (goUserNewPremiumAccountPanel.activeInHierarchy)
				{
					CGuiInformationMessage gui=IxnoTor.Instance.GetComponent<CGuiInformationMessage>();
					gui.OpenInformationMessagePanel(MessageID.MESS_thanksforregisterpremium);
					ClosePanel(goUserNewPremiumAccountPanel);
				}else
				if (goUserNewBasicAccountPanel.activeInHierarchy)
				{
					CGuiInformationMessage gui=IxnoTor.Instance.GetComponent<CGuiInformationMessage>();
					gui.OpenInformationMessagePanel(MessageID.MESS_thanksforregisterbasic);
					ClosePanel(goUserNewBasicAccountPanel);
				}
			}
		}
		
		/// <summary>
		/// Draws the premium description as a named IMGUI text area and mirrors its text into the
		/// textbox, as the profile editor does.
		/// </summary>
		void OnGUIUserNewPremiumAccount(){
			
						dfPanel userNewPanel=goUserNewPremiumAccountPanel.GetComponent<dfPanel>();
						
						dfTextbox information=userNewPanel.Find<dfTextbox>("BindEdit_information");
						GUI.SetNextControlName("InformationTextArea");
						tempEditedNewAccountInformation=GUI.TextArea(information.GetScreenRect(),tempEditedNewAccountInformation);
						information.Text=tempEditedNewAccountInformation;
			
						dfTextbox company=userNewPanel.Find<dfTextbox>("BindEdit_company");
						dfTextbox email=userNewPanel.Find<dfTextbox>("BindEdit_email");
						dfTextbox firstname=userNewPanel.Find<dfTextbox>("BindEdit_firstname");
						dfTextbox lastname=userNewPanel.Find<dfTextbox>("BindEdit_lastname");
				
						// While the named text area has keyboard focus, the four df textboxes on
						// the same form are unfocused, so only the text area keeps focus.
						if (GUI.GetNameOfFocusedControl()=="InformationTextArea")
						{
							company.Unfocus();
							email.Unfocus();
							firstname.Unfocus();
							lastname.Unfocus();
						}
		}
	}
}
