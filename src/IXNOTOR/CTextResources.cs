/*
 * Serves the application's user-facing labels, prompts and error texts from three static tables
 * keyed by enum identifiers. The first read of Instance creates the single object and fills each
 * table with built-in French defaults before publishing it, so lookups always find a populated
 * table. LoadLocal then asks CDictionary for language-specific entries; each of the three
 * callbacks overwrites the entries whose identifier parses to a defined enum member and sets its
 * own ready flag. IsLocalReady turns true only after all three callbacks have run. Lookups fall
 * back to a fixed default entry when a key is absent, so those default keys must stay in the
 * tables.
 */
using System;
using System.Collections.Generic;

namespace IXNOTOR
{
	public class CTextResources
	{
		/// <summary>
		/// Volatile so that a thread passing the unlocked null check sees the instance only after
		/// it is fully built.
		/// </summary>
		private static volatile CTextResources _instance;
		static private object _lock = new object();
		/// <summary>
		/// The tables are static but are only filled and read through instance methods, so callers
		/// reach them via Instance, which guarantees they exist.
		/// </summary>
		static private Dictionary<MessageID, string> MessageList;
        static private Dictionary<LabelID, string> LabelList;
        static private Dictionary<ErrorID, string> ErrorList;
		
		/// <summary>
		/// All three flags start false and are reset by LoadLocal, so IsLocalReady is false until a
		/// load finishes, even though the built-in defaults are already usable.
		/// </summary>
		private static bool labelReady = false;
		private static bool messageReady = false;
		private static bool errorReady = false;

		
		/// <summary>
		/// Private so that Instance is the only way to create the object.
		/// </summary>
		private CTextResources()
		{
		}
		
		public static CTextResources Instance
		{
			get
			{
				if(_instance == null) 
				{
					// The second null check inside the lock stops two threads that both saw null
					// from each building an instance.
					lock(_lock) 
					{
						if(_instance == null)
						{
							CTextResources resources = new CTextResources();
							// Init runs on a local before the field is assigned, so no other
							// thread can read an instance whose tables are not yet filled.
							resources.Init();
							_instance = resources;
						}
					}
				}
				
				return _instance;
			}
		}
		
		/// <summary>
		/// Each init method replaces its table with a new dictionary, so running them again would
		/// discard entries loaded by LoadLocal; Instance runs them once.
		/// </summary>
		private void Init()
		{
			initMessage();
			initLabel();
			initError();
		}
		
		private void initMessage()
		{
			MessageList = new Dictionary<MessageID, string>();
			
			MessageList[MessageID.MESS_logout]						= "Voulez-vous fermer votre session IxnoTor ?";
			MessageList[MessageID.MESS_lostpassword]				= "Votre mot de passe va être regénéré et le précédent ne sera plus utilisable.\nVoulez-vous continuer ?";
			MessageList[MessageID.MESS_deletecontact]				= "Voulez-vous supprimer ce contact ?\nTous les éléments partagés ne seront plus accessibles.";
			MessageList[MessageID.MESS_deletegeosound]				= "Voulez-vous supprimer ce son ?\nTous les éléments partagés ne seront plus accessibles.";
			MessageList[MessageID.MESS_deletesoundcourse]			= "Voulez-vous supprimer ce parcours ?";
			MessageList[MessageID.MESS_deletefavorites]				= "Voulez-vous supprimer ce favoris ?";
			MessageList[MessageID.MESS_deleteallfavorites]			= "Voulez-vous supprimer tous les favoris ?";
			MessageList[MessageID.MESS_unlinkgeosound]				= "Voulez-vous supprimer ce son de ce parcours ?";
			MessageList[MessageID.MESS_thanksforregisterpremium] 	= "L'Atelier Nova et l'équipe de IxnoTor vous remercient pour l'intérêt que vous portez à IxnoTor : Murmures. Nous allons rapidement prendre contact avec vous.";
			MessageList[MessageID.MESS_thanksforregisterbasic] 		= "L'Atelier Nova et l'équipe de IxnoTor vous remercient pour l'intérêt que vous portez à IxnoTor : Murmures. Vous allez recevoir un email de confirmation.";
			MessageList[MessageID.MESS_notonyourchannel]			= "Vous ne pouvez pas créer de son car vous êtes sur un canal public. Assurez-vous d'être connecté et de choisir le canal Mes Ressources.";
			MessageList[MessageID.MESS_quit]						= "Voulez-vous quitter l'application IxnoTor ?";
			MessageList[MessageID.MESS_loadinginprogress]			= "Chargement en cours...";
			MessageList[MessageID.MESS_norightsonthischannel]		= "Droits insuffisants pour la création de sons sur ce canal.";
			// getMessage returns this entry for any MessageID without its own text, so it must
			// stay in the table.
			MessageList[MessageID.MESS_default] 					= "Voulez-vous continuer ?";
		}
		
		private void initLabel()
		{
			LabelList = new Dictionary<LabelID, string>();
			
			LabelList[LabelID.HEADER_APPLICATION]					= "Applications";
			LabelList[LabelID.BUTTON_INSITU]						= "Sur place";
			LabelList[LabelID.BUTTON_FROMHOME]						= "De chez vous";
			LabelList[LabelID.WELCOME_PANELTITLE]					= "BIENVENUE";
			LabelList[LabelID.WELCOME_BUTTON]						= "Cliquez ici pour commencer\n\nN'oubliez pas votre casque";
			LabelList[LabelID.WELCOME_CONTENT]						= "IxnoTor est une application de diffusion de sons géolocalisés qui propose une écoute inédite et spatialisée du son en fonction du trajet, de l’orientation et de la géolocalisation de l’utilisateur.";
			LabelList[LabelID.INTRO_PANELTITLE]						= "Choisir votre\nmode d'écoute";
			LabelList[LabelID.INTRO_CONTENT_FROMHOME]				= "De chez vous, simulez un déplacement physique en entrant dans les bulles pour en déclencher leurs contenus.";
			LabelList[LabelID.INTRO_CONTENT_INSITU]					= "Sur place, lancez la géolocalisation et dirigez-vous vers les bulles pour en déclencher leurs contenus.";
			LabelList[LabelID.HELP_MENUTITLE]						= "AIDE";
			LabelList[LabelID.HELP_PANELTITLE]						= "AIDE";
			// These content labels are empty unless the loaded dictionary supplies text for them.
			LabelList[LabelID.HELP_CONTENT]							= string.Empty;
			LabelList[LabelID.ABOUT_MENUTITLE]						= "À PROPOS";
			LabelList[LabelID.ABOUT_PANELTITLE]						= "À PROPOS";
			LabelList[LabelID.ABOUT_CONTENT]						= string.Empty;
			LabelList[LabelID.LEGAL_MENUTITLE]						= "INFORMATIONS LÉGALES";
			LabelList[LabelID.LEGAL_PANELTITLE]						= "INFORMATIONS LÉGALES";
			LabelList[LabelID.LEGAL_CONTENT]						= string.Empty;
			LabelList[LabelID.AGREEMENT_MENUTITLE]					= "CONDITIONS D'UTILISATION";
			LabelList[LabelID.AGREEMENT_PANELTITLE]					= "CONDITIONS D'UTILISATION";
			LabelList[LabelID.AGREEMENT_CONTENT0]					= string.Empty;
			LabelList[LabelID.AGREEMENT_CONTENT1]					= string.Empty;
			LabelList[LabelID.LOGIN_PANELTITLE]						= "CONNEXION";
			LabelList[LabelID.LOGIN_BUTTON]							= "CONNEXION";
			LabelList[LabelID.IDENT_TITLE]							= "Identifiant";
			LabelList[LabelID.PASSWORD_TITLE]						= "Mot de passe";
			LabelList[LabelID.LOSTPASSWORD_BUTTON]					= "MOT DE PASSE OUBLIÉ ?";
			LabelList[LabelID.CREATEACCOUNT_BUTTON]					= "CRÉER UN COMPTE";
			LabelList[LabelID.LOSTPASSWORD_PANELTITLE]				= "MOT DE PASSE OUBLIÉ";

			LabelList[LabelID.maxSoundDuration]						= "Durée totale maximum des sons (s)";
			LabelList[LabelID.totalSoundDuration]					= "Total utilisé";
			LabelList[LabelID.maxContact]							= "Nombre maximum de contacts";
			LabelList[LabelID.totalContact]							= "Total utilisé";
			LabelList[LabelID.maxChannel]							= "Nombre maximum de canaux";
			LabelList[LabelID.totalChannel]							= "Total utilisé";
			LabelList[LabelID.HISTORYONOFF]							= "Historique";
			LabelList[LabelID.LOCATIONONOFF]						= "Localisation au lancement";
			
			LabelList[LabelID.PublicChannel]						= "Ressources publiques";
			LabelList[LabelID.PublicChannelInfo]					= "Ressources publiques\n\nL'ensemble des ressources sonores publiées sur les différents canaux publiques.";
			LabelList[LabelID.PrivateChannel]						= "Mes ressources";
			LabelList[LabelID.PrivateChannelInfo]					= "Mes ressources\n\nL'ensemble des ressources sonores que vous avez créées.";
			LabelList[LabelID.NewSound]								= "Nouveau son";
			LabelList[LabelID.SOUNDTYPE_BALISE]						= "SON BALISE";
			LabelList[LabelID.SOUNDTYPE_DIRECTIONNEL]				= "SON DIRECTIONNEL";
			LabelList[LabelID.SOUNDTYPE_STEREO]						= "SON STÉRÉO";
			LabelList[LabelID.SOUNDTYPE_AMBIENT]					= "SON AMBIANCE";
			LabelList[LabelID.SOUNDTYPE_ZONE]						= "SON ZONE";
			LabelList[LabelID.SOUNDTYPE_MESSAGE]					= "SON MESSAGE";
			LabelList[LabelID.SOUNDTYPE_BINAURAL]					= "SON BINAURAL";
			LabelList[LabelID.SOUNDTYPE_OTHER]						= "SON";
			LabelList[LabelID.SOUNDTYPE]							= "TYPE DE SON";
			LabelList[LabelID.BALISE]								= "Balise";
			LabelList[LabelID.DIRECTIONNEL]							= "Directionnel";
			LabelList[LabelID.STEREO]								= "Stéréo";
			LabelList[LabelID.LATITUDETITLE]						= "Latitude";
			LabelList[LabelID.LONGITUDETITLE]						= "Longitude";
			LabelList[LabelID.SELECTAPICTURE]						= "Choisir une image";
			LabelList[LabelID.SELECTASOUND]							= "Choisir un son";
			LabelList[LabelID.NEWFILERECORDED]						= "Nouveau fichier enregistré";
			
			LabelList[LabelID.QUIT]									= "QUITTER";
			LabelList[LabelID.SIGNIN]								= "INSCRIPTION";
			LabelList[LabelID.LOGIN]								= "CONNEXION";
			LabelList[LabelID.LOGOUT]								= "DÉCONNEXION";
			
			LabelList[LabelID.CONTACTS]								= "CONTACTS";
			LabelList[LabelID.PROFILE]								= "PROFIL";
			LabelList[LabelID.CHANNELS]								= "CANAUX";
			LabelList[LabelID.GEOSOUNDS]							= "SONS AFFICHÉS";
			LabelList[LabelID.SOUNDCOURSES]							= "PARCOURS";
			LabelList[LabelID.HISTORY]								= "HISTORIQUE";
			LabelList[LabelID.FAVORITES]							= "FAVORIS";
			LabelList[LabelID.PENDINGSHARED]						= "SONS PARTAGÉS";
			LabelList[LabelID.CREATEGEOSOUND]						= "Déposer un son";
			LabelList[LabelID.RESOURCESTITLE]						= "RESSOURCES";
			LabelList[LabelID.PARAMETERS]							= "PARAMETRES";
			LabelList[LabelID.RECORD]								= "ENREGISTER";
			LabelList[LabelID.STOPRECORDING]						= "ARRÊTER L'ENREGISTREMENT";
			LabelList[LabelID.RECORDINGINPROGRESS]					= "Enregistrement en cours";
			LabelList[LabelID.LISTENRECORD]							= "ÉCOUTER";
			LabelList[LabelID.AUDIORECORDERTITLE]					= "ENREGISTREMENT AUDIO";
			LabelList[LabelID.USERCONTACTSTITLE]					= "CONTACTS";
			LabelList[LabelID.COMPANYTITLE]							= "SOCIÉTÉ";
			LabelList[LabelID.FIRSTNAME]							= "PRÉNOM";
			LabelList[LabelID.LASTNAME]								= "NOM";
			LabelList[LabelID.ERRORTITLE]							= "ERREUR";
			LabelList[LabelID.SOUNDTITLE]							= "SON";
			LabelList[LabelID.SOUNDSTITLE]							= "SONS";
			LabelList[LabelID.SEARCHFOR]							= "Recherche";
			LabelList[LabelID.FAVORITESTITLE]						= "FAVORIS";
			LabelList[LabelID.SOUNDCOURSEEDITTITLE]					= "DESCRIPTION DU PARCOURS";
			LabelList[LabelID.USERACCOUNTTITLE]						= "MON COMPTE";
			LabelList[LabelID.ABOUTMETITLE]							= "A PROPOS DE MOI";
			LabelList[LabelID.MYINFORMATION]						= "MES INFORMATIONS";
			LabelList[LabelID.MYLOGININFORMATION]					= "MES INFOS DE CONNEXION";
			LabelList[LabelID.CONFNEWPASSWORDTITLE]					= "CONFIRMATION";
			LabelList[LabelID.NEWPASSWORDTITLE]						= "NOUVEAU MOT DE PASSE";
			LabelList[LabelID.SUBSCRIBE]							= "S'INSCRIRE";
			LabelList[LabelID.BASICINFOS]							= "- Déposez et partagez...";
			LabelList[LabelID.BASICBUTTON]							= "BASIC";
			LabelList[LabelID.PREMIUMINFOS]							= "- Déposez et partagez...";
			LabelList[LabelID.PREMIUMBUTTON]						= "PREMIUM";
			LabelList[LabelID.CONFEMAILTITLE]						= "CONFIRMATION";
			LabelList[LabelID.CONFPASSWORDTITLE]					= "CONFIRMATION";
			LabelList[LabelID.LIBRARYPANELTITLE]					= "LIBRAIRIE SONS";
			LabelList[LabelID.CONFIRMATIONTITLE]					= "CONFIRMATION";
			LabelList[LabelID.INFORMATIONSTITLE]					= "INFORMATIONS";
			LabelList[LabelID.SHAREASOUND]							= "PARTAGER UN SON";
			LabelList[LabelID.SHARE]								= "PARTAGER";
			LabelList[LabelID.SELECTCONTACTS]						= "CHOISIR DES CONTACTS...";
			LabelList[LabelID.EXISTINGCONTACTS]						= "CONTACTS EXISTANTS";
			LabelList[LabelID.EMAILSCONTACTS]						= "EMAILS DES CONTACTS";
			LabelList[LabelID.ACCEPT]								= "ACCEPTER";
			LabelList[LabelID.DECLINE]								= "REFUSER";
			LabelList[LabelID.SEND]									= "ENVOYER";
			LabelList[LabelID.SAVE]									= "SAUVEGARDER";
			LabelList[LabelID.VALIDATE]								= "VALIDER";
			LabelList[LabelID.CANCEL]								= "ANNULER";
			LabelList[LabelID.CLOSE]								= "FERMER";
			LabelList[LabelID.OK]									= "OK";
			LabelList[LabelID.NEW]									= "NOUVEAU...";
			LabelList[LabelID.BACK]									= "Retour";
			LabelList[LabelID.AUTHOR]								= "AUTEUR";
			LabelList[LabelID.CURATOR]								= "ÉDITEUR";
			LabelList[LabelID.CREATIONDATE]							= "CRÉATION";
			LabelList[LabelID.PUBLISHEDDATE]						= "PUBLICATION";
			LabelList[LabelID.VIEWS]								= "VUES";
			LabelList[LabelID.COORDINATES]							= "COORDONNÉES";
			LabelList[LabelID.RADIUS]								= "RAYON";
			LabelList[LabelID.SOURCE]								= "SOURCE";
			LabelList[LabelID.DESCRIPTION]							= "DESCRIPTION";
			LabelList[LabelID.TITLE]								= "TITRE";
			LabelList[LabelID.FILE]									= "FICHIER";
			LabelList[LabelID.TYPE]									= "TYPE";
			LabelList[LabelID.CLEAR]								= "EFFACER";
			LabelList[LabelID.PUBLISHED]							= "Publié";
			LabelList[LabelID.BOUNDARY]								= "Borne";
			LabelList[LabelID.INSITU]								= "In Situ";
			LabelList[LabelID.URL]									= "URL";
			LabelList[LabelID.SHAREDWITHME]							= "Partagés avec moi";
			LabelList[LabelID.IDENT]								= "IDENTIFIANT";
			LabelList[LabelID.PASSWORD]								= "MOT DE PASSE";
			LabelList[LabelID.LOSTPASSWORD]							= "MOT DE PASSE OUBLIÉ";
			LabelList[LabelID.EMAIL]								= "E-MAIL";
			LabelList[LabelID.CHANNEL]								= "CANAL";
			LabelList[LabelID.CHANNELSTITLE]						= "CANAUX";
			LabelList[LabelID.NOCHANNEL]							= "Vous n'avez pas encore d'éléments";


			// getLabel returns this entry for any LabelID without its own text, so it must stay in
			// the table.
			LabelList[LabelID.Unknown]								= "???";
		}
		
		private void initError()
		{
			ErrorList = new Dictionary<ErrorID, string>();

			ErrorList[ErrorID.ERROR_empty_login] 				= "Vous n'avez pas indiqué votre identifiant";
			ErrorList[ErrorID.ERROR_empty_password] 			= "Vous n'avez pas indiqué votre mot de passe";
			ErrorList[ErrorID.ERROR_wronglogin]					= "L'identifiant ou le mot de passe est erroné";
			ErrorList[ErrorID.ERROR_empty_lastname] 			= "Vous n'avez pas indiqué votre nom";
			ErrorList[ErrorID.ERROR_empty_firstname]		    = "Vous n'avez pas indiqué votre prénom";
			ErrorList[ErrorID.ERROR_invalid_email] 				= "L'email entré est invalide";
			ErrorList[ErrorID.ERROR_invalid_confemail] 			= "La confirmation de l'email est invalide";
			ErrorList[ErrorID.ERROR_notequal_email] 			= "L'email et sa confirmation ne correspondent pas";
			ErrorList[ErrorID.ERROR_empty_company] 				= "Vous n'avez pas indiqué le nom de votre entreprise ou association";
			ErrorList[ErrorID.ERROR_toosmall_login] 			= "Votre identifiant est trop court ; il doit comporter au moins 4 caractères";
			ErrorList[ErrorID.ERROR_login_alreadyused]			= "Cet identifiant est déjà utilisé";
			// Indexer assignment overwrites an existing key instead of throwing as Add would, so
			// this repeated key simply replaces the earlier value.
			ErrorList[ErrorID.ERROR_empty_password]				= "Vous n'avez pas indiqué votre mot de passe";
			ErrorList[ErrorID.ERROR_toosmall_password] 			= "Le mot de passe entré est trop court ; il doit comporter au moins 8 caractères";
			ErrorList[ErrorID.ERROR_notequal_password] 			= "Le mot de passe et sa confirmation ne correspondent pas";
			ErrorList[ErrorID.ERROR_user_alreadyregistred] 		= "Cet identifiant est déjà enregistré";
			ErrorList[ErrorID.ERROR_request_alreadysent] 		= "La demande de création de compte a déjà été envoyée";
			ErrorList[ErrorID.ERROR_oldpassword] 				= "Le mot de passe actuel saisi est erroné";
			ErrorList[ErrorID.ERROR_empty_title] 				= "Vous n'avez pas indiqué de titre";
			ErrorList[ErrorID.ERROR_empty_description]			= "Vous n'avez pas indiqué de description";
			ErrorList[ErrorID.ERROR_type_latitude] 				= "La latitude semble erronée";
			ErrorList[ErrorID.ERROR_empty_latitude]				= "La latitude est manquante";
			ErrorList[ErrorID.ERROR_type_longitude] 			= "La longitude semble erronée";
			ErrorList[ErrorID.ERROR_empty_longitude] 			= "La longitude est manquantee";
			ErrorList[ErrorID.ERROR_wrong_coordinates] 			= "Le jeu de coordonnées est erroné";
			ErrorList[ErrorID.ERROR_type_radius] 				= "Le rayon semble erronée";
			ErrorList[ErrorID.ERROR_toosmall_radius] 			= "Le rayon doit être entre 10 et 100 mètres";
			ErrorList[ErrorID.ERROR_empty_soundfilename] 		= "Le titre du son est manquant";
			ErrorList[ErrorID.ERROR_empty_url] 					= "Le lien vers la ressource son est manquant";
			ErrorList[ErrorID.ERROR_notfound_sound]				= "La source sonore est introuvable";
			ErrorList[ErrorID.ERROR_unknown_geosound] 			= "La ressource sonore est introuvable";
			ErrorList[ErrorID.ERROR_invalid_geosounddoi] 		= "L'identifiant de la ressource sonore est erroné";
			ErrorList[ErrorID.ERROR_empty_geosound_type] 		= "Le type de ressource sonore est erroné";
			ErrorList[ErrorID.ERROR_empty_geosounddoi] 			= "L'identifiant de la ressource sonore est manquant";
			ErrorList[ErrorID.ERROR_unknown_history] 			= "L'identifiant de l'historique est inconnu";
			ErrorList[ErrorID.ERROR_invalid_historydoi] 		= "L'identifiant de l'historique est erroné";
			ErrorList[ErrorID.ERROR_empty_historydoi] 			= "L'identifiant de l'historique est vide";
			ErrorList[ErrorID.ERROR_wrongstatus] 				= "Le changement de status est incorrect";
			ErrorList[ErrorID.ERROR_empty_recipients] 			= "Il faut indiquer au moins un destinataire";
			ErrorList[ErrorID.ERROR_empty_userdoi] 				= "L'identifiant de l'utilsateur est manquant";
			ErrorList[ErrorID.ERROR_unknown_user] 				= "L'identifiant de l'utilisateur est inconnu";
			ErrorList[ErrorID.ERROR_empty_touserdoi] 			= "L'identifiant du destinataire est manquant";
			ErrorList[ErrorID.ERROR_invalid_imageselected] 		= "L'image n'est pas dans un format supporté";
			ErrorList[ErrorID.ERROR_notconnected]				= "Vous semblez ne pas être connecté.\n Vérifiez que vous avez un accès à Internet et que votre compte est bien actif.";
			ErrorList[ErrorID.ERROR_GPS]						= "Le GPS n'est pas actif (service de localisation). Merci de l'activer.";
			ErrorList[ErrorID.ERROR_Internet]					= "Votre accès à Internet n'est pas actif. Pour utiliser cette application, un accès à Internet est nécessaire.";
			ErrorList[ErrorID.ERROR_server]						= "Une erreur interne est survenue au niveau du serveur.";
			// The trailing colon and space matter: both getError overloads append the unresolved
			// identifier directly after this text.
			ErrorList[ErrorID.ERROR_internal]					= "Une erreur interne est survenue : ";
			ErrorList[ErrorID.ERROR_invalid_soundselected] 		= "Ce fichier ne peut pas être utilisé.";

		}

		/// <summary>
		/// Static and independent of Instance; it reports whether the last LoadLocal has completed
		/// all three callbacks, not whether the loads succeeded.
		/// </summary>
		public static bool IsLocalReady
		{
			get{return (labelReady && messageReady && errorReady);}
		}

		
		/// <summary>
		/// Flags are cleared before the three requests so that IsLocalReady cannot report true from
		/// an earlier load. The requests are issued in the order label, message, error, but each
		/// flag is set only by its own callback, so readiness does not depend on the order in which
		/// the callbacks arrive.
		/// </summary>
		public void LoadLocal(Language language)
		{
			errorReady = messageReady = labelReady = false;
			
	        CDictionary.Instance.LoadLabel(language, new DictionaryResultDelegate(LoadLabelDelegate));
	        CDictionary.Instance.LoadMessage(language, new DictionaryResultDelegate(LoadMessageDelegate));
	        CDictionary.Instance.LoadError(language, new DictionaryResultDelegate(LoadErrorDelegate));
		}
		/// <summary>
		/// Merges loaded label entries over the current table. If CError reports an error under the
		/// "listDictionaryLabel" key the entries are ignored and the defaults stay, but the flag is
		/// still set so that IsLocalReady can complete.
		/// </summary>
		private void LoadLabelDelegate(List<CDataDictionary> dictEntries)
		{
			if (!CError.Instance.IsError("listDictionaryLabel"))
			{
		        // Entries not handled here keep their current text; the table is never cleared, so
		        // a partial dictionary only overrides the labels it names.
		        foreach(CDataDictionary item in dictEntries)
		        {
		        	try
		        	{
		        		// Parsing ignores case, so an ident of "ok" maps to LabelID.OK. An unknown
		        		// name throws ArgumentException, and a null ident throws
		        		// ArgumentNullException, which derives from it; both are caught below and
		        		// the entry is skipped.
		        		LabelID type = (LabelID) Enum.Parse(typeof(LabelID), item.ident, true);
		        		
		                // Enum.Parse also accepts numeric strings: "9999" yields (LabelID)9999
		                // without throwing, and this check rejects it unless some member has that
		                // value.
		                if (Enum.IsDefined(typeof(LabelID), type)) 
		                {
		                    // Either replaces a built-in default or adds a defined label that had
		                    // no default.
		                    LabelList[type] = item.str;
		                }
		        	}
		        	catch(ArgumentException) {}
		        }
		        labelReady = true;
			}
			else
			{
				// Set even on error, so a failed label load still lets IsLocalReady become true
				// with the built-in texts.
				labelReady = true;
			}
		}
		
		/// <summary>
		/// Works like LoadLabelDelegate for the message table, checking the "listDictionaryMessage"
		/// error key and keeping defaults for anything not supplied.
		/// </summary>
		private void LoadMessageDelegate(List<CDataDictionary> dictEntries)
		{
			if (!CError.Instance.IsError("listDictionaryMessage"))
			{
		        foreach(CDataDictionary item in dictEntries)
		        {
		        	try
		        	{
		        		// Case-insensitive parse; unknown or null idents throw and are skipped by
		        		// the catch below.
		        		MessageID type = (MessageID) Enum.Parse(typeof(MessageID), item.ident, true);
		        		
		                // Filters numeric idents that parse to values with no MessageID member.
		                if (Enum.IsDefined(typeof(MessageID), type)) 
		                {
		                    MessageList[type] = item.str;
		                }
		        	}
		        	catch(ArgumentException) {}
		        }
		        messageReady = true;
			}
			else
			{
				// Set even on error so readiness is not blocked by a failed message load.
				messageReady = true;
			}
		}
		
		/// <summary>
		/// Works like LoadLabelDelegate for the error table, checking the "listDictionaryError"
		/// error key.
		/// </summary>
		private void LoadErrorDelegate(List<CDataDictionary> dictEntries)
		{
			if (!CError.Instance.IsError("listDictionaryError"))
			{
		        foreach(CDataDictionary item in dictEntries)
		        {
		        	try
		        	{
		        		// Case-insensitive parse; unknown or null idents throw and are skipped by
		        		// the catch below.
		        		ErrorID type = (ErrorID) Enum.Parse(typeof(ErrorID), item.ident, true);
		        		
		                // Filters numeric idents that parse to values with no ErrorID member.
		                if (Enum.IsDefined(typeof(ErrorID), type)) 
		                {
		                    // A loaded text for ERROR_internal also changes the prefix used by
		                    // both getError overloads for unresolved identifiers.
		                    ErrorList[type] = item.str;
		                }
		        	}
		        	catch(ArgumentException) {}
		        }
		        errorReady = true;
			}
			else
			{
				// Set even on error so readiness is not blocked by a failed error load.
				errorReady = true;
			}
		}
		
		/// <summary>
		/// Looks up by key and otherwise returns the LabelID.Unknown entry; for example an
		/// undefined value such as (LabelID)9999 returns that fallback text.
		/// </summary>
		public string getLabel(LabelID label)
		{
			return (LabelList.ContainsKey(label) ? LabelList[label] : LabelList[LabelID.Unknown]);
		}
		
		/// <summary>
		/// Missing keys fall back to the MESS_default entry, so a prompt with no text of its own
		/// still shows a generic question.
		/// </summary>
		public string getMessage(MessageID message)
		{
			return (MessageList.ContainsKey(message) ? MessageList[message] : MessageList[MessageID.MESS_default]);
		}
		
		/// <summary>
		/// Missing keys return the ERROR_internal text followed by the enum value, which converts
		/// to its member name or, for an undefined value such as (ErrorID)77, to "77".
		/// </summary>
		public string getError(ErrorID error)
		{
            return (ErrorList.ContainsKey(error) ? ErrorList[error] : ErrorList[ErrorID.ERROR_internal] + error);
		}

		/// <summary>
		/// Resolves an error identifier string, typically one received as text, to its ErrorID
		/// entry. Any string that cannot be matched to a defined member is appended to the
		/// ERROR_internal text.
		/// </summary>
		public string getError(string error)
		{
			try
			{
				// Case-insensitive, so "error_gps" resolves to ErrorID.ERROR_GPS and returns its
				// text.
				ErrorID id = (ErrorID) Enum.Parse(typeof(ErrorID), error, true);
				if (Enum.IsDefined(typeof(ErrorID), id)) 
                {
					// Delegating to the enum overload also covers a defined member that has no
					// entry in the table.
					return getError(id);
				}
				else
				{
					// Reached for numeric strings such as "123" that parse to a value no member
					// has; the raw string is appended.
					return ErrorList[ErrorID.ERROR_internal] + error;
				}
			}
        	catch(ArgumentException)
			{
				// Unknown names and a null string both land here; concatenating a null adds
				// nothing, so the result is just the ERROR_internal text.
				return ErrorList[ErrorID.ERROR_internal] + error;
			}
        }
    }
}
