/*
 * Builds and runs a left side menu that slides in and out, built from a dictionary of entries
 * keyed by control name. updateMenu clears the scroll panel and creates one panel per entry that
 * suits the current login state, and binds each panel's click to SelectItem, which closes the menu
 * and raises a GameEvent with the entry's action and target. Start has to run first, because it
 * finds the panels and the Show/Hide tweens that OpenLeftMenu and CloseLeftMenu play; _tweening
 * then blocks new transitions until endTweening fires. While the menu is open, a touch-gesture
 * coroutine lets the user drag the panel sideways. DispatchEvent handles GameEvents aimed at this
 * class, which switch GPS or map mode, the playlist, and the offline and cache flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVENTS;



namespace IXNOTOR {
/// <summary>
/// One menu entry. When both onlyconnected and onlynotconnected are false, the entry shows in every
/// login state. A non-null menuItemPanel makes updateMenu build the entry as the application info
/// panel instead of a plain item.
/// </summary>
public class CDataMenuItem {
	public LabelID			label;				// label to display
	public string 			target = string.Empty;	// controller to call
	public bool				onlyconnected;		// display this item only if connected to server
	public bool				onlynotconnected;	// display this item only if not connected to server
	public GameEventType	action = GameEventType.Open;	// action for this new event (open or close)
	public dfPanel			menuItemPanel;		// use this dfPanel instead of infoPanel
}


public class CGuiLeftMenu : CGui {

	// Template for menuItem
	public dfPanel	LeftMenuItem;
	/// <summary>
	/// InitMenu assigns this to the INFO entry. When staticLeftMenu is set, it is also used
	/// directly as the info panel.
	/// </summary>
	public dfPanel	MenuItemPanel;
	
	// Private members
	private dfPanel 			_LeftMenuPanel;
	private dfScrollPanel 		_MenuScrollPanel;
	private dfPanel 			_BackGround;
	private dfDragHandle		_drag;

	private dfTweenComponentBase TweenShowMenu;
	private dfTweenComponentBase TweenHideMenu;

	private dfTweenComponentBase TweenShowBackGround;
	private dfTweenComponentBase TweenHideBackGround;

	/// <summary>
	/// _open changes as soon as an open or close starts, while _tweening stays true until
	/// endTweening runs. A call that arrives during an animation is dropped, not queued.
	/// </summary>
	private bool 	_open;
	private bool 	_tweening;
	
	
	// List of items, behaviour to do with there are selected
	private Dictionary<string, CDataMenuItem> menu = new Dictionary<string, CDataMenuItem> {

		// dynamic default panel
		{ "INFO",		new CDataMenuItem() { label = LabelID.Unknown, menuItemPanel = null}},
			
		// Basic menu
		{ "ABOUT",		new CDataMenuItem() { label = LabelID.ABOUT_MENUTITLE,		target = "CGuiAbout" }},
		{ "LEGAL",		new CDataMenuItem() { label = LabelID.LEGAL_MENUTITLE,		target = "CGuiLegalInfo" }},
		{ "AGREEMENT",	new CDataMenuItem() { label = LabelID.AGREEMENT_MENUTITLE,	target = "CGuiAgreement" }},
		{ "HELP",		new CDataMenuItem() { label = LabelID.HELP_MENUTITLE,		target = "CGuiHelp" }},
		
		{ "SETTINGS",			new CDataMenuItem() { onlyconnected=true, label = LabelID.SETTINGS_TITLE,		target = "CGuiUserParameters" } },
		
		{ "REGISTRATION",	new CDataMenuItem() { onlynotconnected=true,action = GameEventType.OpenUserNewAccountPanel,
													label =  LabelID.REGISTRATION_TITLE,	
																		target = "CGuiUserAccount" 	 }},
		
		{ "PROFIL",			new CDataMenuItem() { onlyconnected=true, 	action = GameEventType.Open,
													label = LabelID.PROFIL_TITLE, 	
																		target = "CGuiUserAccount" 	 }},
		
		{ "CONNECTION",		new CDataMenuItem() { onlynotconnected=true,action = GameEventType.Open,
													label = LabelID.CONNECTION_TITLE,
																		target = "CGuiUser" 	}},
		
		{ "DECONNECTION",	new CDataMenuItem() { onlyconnected=true, action = GameEventType.Logout,
													label =  LabelID.DECONNECTION_TITLE,
																		target = "CGuiUser" 	 }},
	};
	
	/// <summary>
	/// Decides whether the cachecontrol panel is enabled and whether the offline and cache buttons
	/// get refreshed.
	/// </summary>
	public bool viewCacheButtons = false;
	
	private dfPanel _infoPanel;
	private dfPanel infoPanel;
	
	/// <summary>
	/// Records the application and login state the menu was last built for. OpenLeftMenu compares
	/// against it to decide whether to rebuild.
	/// </summary>
	private string currentApplicationDoi = string.Empty;
	private bool currentConnected;

	private Color white = new Color(1, 1, 1);
	private Color black = new Color(0, 0, 0);


	/// <summary>
	/// When true, updateMenu keeps the existing children and createMenuItem looks them up by name
	/// instead of clearing the panel and instantiating new ones.
	/// </summary>
	private static bool staticLeftMenu = false;


	// is menu open
	public bool IsOpen {
		get { return _open; }
	}
	



	// Each item send selected
	// we give to CGUIIxnotor the target and close menu, openning is give by the subscenes calling us
	public void SelectItem(dfControl control, dfMouseEventArgs mouseEvent) {
		Debug.Log("Menu: "+control.name);
		// Only entries with a non-empty target do anything. INFO has an empty target, so a click
		// on the info panel is ignored.
		if (menu.ContainsKey(control.name) && menu[control.name].target != string.Empty ) {
			CloseLeftMenu();
			CEvents.instance.Raise(new GameEvent( menu[control.name].action, menu[control.name].target));
		}
	}



	/// <summary>
	/// Static, so every instance passes the same settings to CTouchGesture.
	/// </summary>
	private static CTouchGesture.GestureSettings GestureSetting = new CTouchGesture.GestureSettings();


	/// <summary>
	/// Creates a menu item.
	/// </summary>
	/// <returns>The menu item.</returns>
	/// <param name="label">Label for text</param>
	/// <param name="name">DF Control Name</param>
	/// <param name="template">Paneles, if none using LeftMenuItem</param>
	private dfPanel createMenuItem(LabelID label, string name, ref int rank, dfPanel template = null) {
		float DEFAULT_SCREEN_HEIGHT = 768f; 
		float GUI_SCALE = Screen.height / DEFAULT_SCREEN_HEIGHT;
		
		dfPanel menu_item;

		// In dynamic mode each item is cloned from the given template, or from LeftMenuItem when
		// no template is given.
		if ( ! staticLeftMenu ) {
			if ( template == null )
				menu_item = Instantiate(LeftMenuItem) as dfPanel;
			else
				menu_item = Instantiate(template) as dfPanel;

			menu_item.name = name;

			
			// The clone carries the template's binding. Unbinding, retargeting and rebinding makes
			// the clone's click call this component's SelectItem.
			dfEventBinding binding = menu_item.GetComponent<dfEventBinding>();
			if ( binding != null) {
				binding.enabled = true;
				binding.Unbind();
				binding.DataTarget.Component = this;
				binding.DataTarget.MemberName = "SelectItem";
				binding.Bind();
			}
			
			_MenuScrollPanel.AddControl(menu_item);
			// rank is post-incremented and passed by ref, so the first item gets ZOrder 0, the
			// next 1, and so on, across calls.
			menu_item.ZOrder = rank++;
		
		}
		else {
			menu_item = _MenuScrollPanel.Find<dfPanel>(name);
		}	

		// The item is sized to the scroll panel's inner width. For example, a width of 300 with 10
		// px of padding on each side gives 280.
		menu_item.Width = _MenuScrollPanel.Width - _MenuScrollPanel.ScrollPadding.horizontal;

		// Label
		dfLabel itemLabel = menu_item.Find<dfLabel>("Item");
		if ( itemLabel != null)
			itemLabel.Text = CTextResources.Instance.getLabel(label);

		return ( menu_item );
	}
	
	
	
	/// <summary>
	/// A spacer uses up a rank without creating a control, so the next item's ZOrder skips one
	/// value.
	/// </summary>
	private void createMenuSpacer(ref int rank) {
		rank++;
	}





	/// <summary>
	/// Clears the submenu
	/// </summary>
	/// <param name="submenu">Submenu.</param>
	private void clearMenu(dfScrollPanel scrollPanel) {
		// Clear Panel menu
		List<GameObject> toDelete = new List<GameObject>();
		// Children are collected first and destroyed afterwards. Unity's Destroy is deferred to
		// the end of the frame, so the old items stay under the panel while the new ones are added
		// in the same frame.
		foreach (Transform child in scrollPanel.transform) {
			toDelete.Add(child.gameObject);
		}

		toDelete.ForEach(child => Destroy(child));
	}
	









	/// <summary>
	/// Inits the info panel.
	/// </summary>
	/// <param name="infoPanel">Info panel.</param>
	private void initInfoPanel(dfPanel infoPanel) {
		// The delegate reads _infoPanel, so the panel is kept in a field instead of being passed
		// through the getApplication call.
		_infoPanel = infoPanel;
		CApplication.Instance.getApplication(
			IxnoTor.Instance.application_doi,
			initInfoPanelDelegate);
	}
	
	/// <summary>
	/// Inits the info panel delegate.
	/// </summary>
	/// <param name="action">Action.</param>
	/// <param name="applications">Applications.</param>
	private void initInfoPanelDelegate(string action, List<CDataApplication> applications) {
		// On an error the panel keeps whatever content it had. Otherwise the first application is
		// bound into it.
		if ( ! guiError.CheckAndDisplayError(action)) {
			foreach( CDataApplication application in applications) {
				CData.BindData(application, ref _infoPanel);


				// Image Icon
				dfWebSprite iconMenu = _infoPanel.Find<dfWebSprite>("IconMenu");
				if ( iconMenu != null) {
					iconMenu.enabled = true;
					
					// The icon URL is built for the sprite's own pixel size. It is only assigned
					// when it differs, so setting the same URL again is avoided.
					string url = WebController.GetApplicationIconMenuURL(application.doi,(int)iconMenu.Width, (int) iconMenu.Height);
					if (iconMenu.URL != url) 
						iconMenu.URL = url;
				}

				dfLabel title = _infoPanel.Find<dfLabel>("Bind_subtitle");
				dfLabel description = _infoPanel.Find<dfLabel>("Bind_description");

				Vector3 pos = description.Position;
				pos.x+=0.001f;	// I don't why ... ?? but this fix all!
				description.Position = pos;

				// only the first application is displayed
				break;
			}
		}
	}


	/// <summary>
	/// Update the menu
	/// </summary>
	public void updateMenu() {
		
		// Reconstruct menu
		if ( ! staticLeftMenu ) {
			// Clear All menu
			clearMenu (_MenuScrollPanel);
		}


		// Create menu
		int rank = 0;
		// Ranks are handed out in the order the keys are enumerated, which sets the z-order of the
		// items.
		foreach(string menu_label in menu.Keys) {
			// A null entry only reserves a rank through createMenuSpacer.
			if (menu[menu_label] == null) {
				this.createMenuSpacer(ref rank);
				continue;
			}

			// Panel HELP, ABOUT, ...
			if ( menu[menu_label].menuItemPanel != null) {
				if (staticLeftMenu )
					infoPanel = this.MenuItemPanel;
				else
					infoPanel = createMenuItem(menu[menu_label].label, menu_label, ref rank, menu[menu_label].menuItemPanel);
				
				// To change content dynamicly
				initInfoPanel(infoPanel);
			}
			// Connection Items & others eventual items
			else if ( 
			         (menu[menu_label].onlyconnected && CUser.Instance.IsConnected) 
			          ||
			        (menu[menu_label].onlynotconnected && ! CUser.Instance.IsConnected)

			         ||
			        
			         (! menu[menu_label].onlyconnected && ! menu[menu_label].onlynotconnected)
			         	) {
				createMenuItem(menu[menu_label].label, menu_label, ref rank);
			}
			// Ignore specific settings of item who are only for sub-section of IxnoTor
		}
		
	
		// These fixed controls sit under _LeftMenuPanel, not the scroll panel. They must be found
		// before updateModeButtonState, which writes to them.
		gpsButton = _LeftMenuPanel.Find<dfLabel>("SetGpsMode");
		mapButton = _LeftMenuPanel.Find<dfLabel>("SetMapMode");
		togglePlayChannelButton = _LeftMenuPanel.Find<dfLabel>("TogglePlayChannel");

		updateModeButtonState();
	}
	
	
	public void InitMenu() {
		_LeftMenuPanel.ZOrder = 50;
		menu["INFO"].menuItemPanel = MenuItemPanel;
	}


	/// <summary>
	/// Start this instance and init components
	/// </summary>
	/// <returns>The start.</returns>
	void Start() {
		currentLanguage[gameObject.name] = Language.fr;	// ensure be updated on first buildmenu processing

		// _LeftMenuPanel is found on this same GameObject. The scroll panel and background are
		// looked up inside it by name.
		_LeftMenuPanel = gameObject.GetComponent<dfPanel>();
		_LeftMenuPanel.ZOrder = 50;
		_open = false;
		_tweening = false;
		dragging = false;
		if (_LeftMenuPanel != null) {
			
			// Init left position
			_MenuScrollPanel = _LeftMenuPanel.Find<dfScrollPanel>("MenuPanel");
			_BackGround = _LeftMenuPanel.Find<dfPanel>("BackGround");
			Vector3 pos = _LeftMenuPanel.RelativePosition;
			// Places the menu off-screen to the left by its own width; for a width of 300 the
			// panel starts at x = -300.
			_MenuScrollPanel.RelativePosition = new Vector3(-_MenuScrollPanel.Width, pos.y, pos.z);
			
			_BackGround.Opacity = 0f;
			_BackGround.IsInteractive = false;
			_BackGround.IsVisible = false;
			
			// Catch tweens
			dfTweenComponentBase[] components = _MenuScrollPanel.GetComponents<dfTweenComponentBase>();
			// Tweens are matched by TweenName "Show" or "Hide". If one is missing, open or close
			// only flips _open, with no animation or background change.
			foreach ( dfTweenComponentBase  tween in components ) {
				if (tween.TweenName == "Show") 
				{
					TweenShowMenu = tween;
				}
				else if (tween.TweenName == "Hide") {
					TweenHideMenu = tween;
				}
			}
			components = _BackGround.GetComponents<dfTweenComponentBase>();
			foreach ( dfTweenComponentBase  tween in components ) {
				if (tween.TweenName == "Show") 
				{
					TweenShowBackGround = tween;
				}
				else if (tween.TweenName == "Hide") {
					TweenHideBackGround = tween;
				}
			}
			
			// listen event left menu openning
			CEvents.instance.AddListener<GameEvent>(DispatchEvent);
		}
	}
	
	
	private dfLabel gpsButton, mapButton, togglePlayChannelButton;
	/// <summary>
	/// The button for the active mode gets its "on" sprite and black text; the other gets "off" and
	/// white. If CLocation is absent the sprites stay as they are, but the texts are still set.
	/// </summary>
	private void updateModeButtonState() {
		// màj du bouton
		CLocation loc = IxnoTor.Instance.GetComponent<CLocation>();	// to have instance.loc.ManualPosition
		if (loc != null) {

			if(loc.Manual) {
				gpsButton.BackgroundSprite = "bouton-left-off";
				gpsButton.Color = white;
				mapButton.BackgroundSprite = "bouton-right-on";
				mapButton.Color = black;
			}else {
				gpsButton.BackgroundSprite = "bouton-left-on";
				gpsButton.Color = black;
				mapButton.BackgroundSprite = "bouton-right-off";
				mapButton.Color = white;
			}			
		}

		gpsButton.Text  = CTextResources.Instance.getLabel(LabelID.BUTTON_INSITU);
		mapButton.Text = CTextResources.Instance.getLabel(LabelID.BUTTON_FROMHOME);


		if (IxnoTor.Instance.PlayListMode) {
			togglePlayChannelButton.BackgroundSprite = "bouton-on";
			togglePlayChannelButton.Color = black;
		} else {
			togglePlayChannelButton.BackgroundSprite = "bouton-off";
			togglePlayChannelButton.Color = white;
		}
		
		updateOfflineCacheButtons();
	}

	private void setGPSMode(bool gpsMode) {
		CLocation loc = IxnoTor.Instance.GetComponent<CLocation>();	// to have instance.loc.ManualPosition
		// The method returns when the requested mode is already active, so SetGPSMode while GPS is
		// on does nothing, not even closing the menu.
		if ((gpsMode && !loc.Manual) || (!gpsMode && loc.Manual))
			return;	// Ne pas changer le mode s'il est déjà fixé

		if (gpsMode) {
			gpsButton.BackgroundSprite = "bouton-left-on";
			gpsButton.Color = black;
			mapButton.BackgroundSprite = "bouton-right-off";
			mapButton.Color = white;
			// Entering GPS mode stops the playlist. Entering map mode instead jumps to the current
			// channel's coordinates.
			CEvents.instance.Raise(new GameEvent(GameEventType.StopPlayList, "CLayoutFooter"));

		}else {
			gpsButton.BackgroundSprite = "bouton-left-off";
			gpsButton.Color = white;
			mapButton.BackgroundSprite = "bouton-right-on";
			mapButton.Color = black;
			IxnoTor.Instance.GetComponent<CLocation>().JumpToPosition(CChannel.Instance.CurrentChannel.longitude,CChannel.Instance.CurrentChannel.latitude);
		}
		CloseLeftMenu();
		// Because of the guard above, loc.Manual always differs from the requested mode here, so
		// toggling it moves into that mode.
		loc.ToggleGPS();
	}

	private void togglePlayChannel(){
		if (IxnoTor.Instance.PlayListMode) {
			CEvents.instance.Raise(new GameEvent(GameEventType.StopPlayList, "CLayoutFooter"));
			togglePlayChannelButton.BackgroundSprite = "bouton-off";
			togglePlayChannelButton.Color = white;
		} else {
			CEvents.instance.Raise(new GameEvent(GameEventType.StartPlayList, "CLayoutFooter"));
			togglePlayChannelButton.BackgroundSprite = "bouton-on";
			togglePlayChannelButton.Color = black;
		}
		// togglePlayChannel always leaves map mode on. The CloseLeftMenu after it covers the case
		// where setGPSMode returned early because map mode was already active.
		setGPSMode(false);
		CloseLeftMenu();
	}
	
	private void updateOfflineCacheButtons() {
		dfPanel cacheControlpanel = _LeftMenuPanel.Find<dfPanel>("cachecontrol");
		if (cacheControlpanel != null) {
			
			// Brings the cache panel in front of the menu items, then enables or disables it from
			// viewCacheButtons. The method stops here when the panel is missing or hidden.
			cacheControlpanel.BringToFront();
			cacheControlpanel.enabled = viewCacheButtons;
			if (!viewCacheButtons) {
				return;
			}
		} else {
			return;
		}
		
		dfLabel offlineButton = _LeftMenuPanel.Find<dfLabel>("ToggleOfflineMode");
		dfLabel cacheButton = _LeftMenuPanel.Find<dfLabel>("ToggleCacheMode");
		if (offlineButton != null) {
			
			if (WebController.Instance.OfflineMode) {
				offlineButton.BackgroundSprite = "bouton-on";
				offlineButton.Color = black;
			}else {
				offlineButton.BackgroundSprite = "bouton-off";
				offlineButton.Color = white;
			}			
		}
		
		if (cacheButton != null) {
			
			if(WebController.Instance.CreateCacheMode) {
				cacheButton.BackgroundSprite = "bouton-on";
				cacheButton.Color = black;
			}else {
				cacheButton.BackgroundSprite = "bouton-off";
				cacheButton.Color = white;
			}			
		}
	}	
	
	private void ToggleOfflineMode() {
		WebController.Instance.OfflineMode = !WebController.Instance.OfflineMode;
		updateOfflineCacheButtons();
	}
	
	private void ToggleCreateCacheMode() {
		WebController.Instance.CreateCacheMode = !WebController.Instance.CreateCacheMode;
		updateOfflineCacheButtons();
	}

	/// <summary>
	/// Dispatchs the events for this Class
	/// </summary>
	/// <returns>The event.</returns>
	/// <param name="e">Event Object</param>
	public void DispatchEvent( GameEvent e) {
		
		// GetType().Name is the runtime class name, so events must target "CGuiLeftMenu" exactly.
		if ( e.target == this.GetType().Name ) {
			switch(e.gameEvent) {
			case GameEventType.Open:
				OpenLeftMenu();
				break;
				
			case GameEventType.Close:
				CloseLeftMenu();
				break;
				
			case GameEventType.SetGPSMode:
				setGPSMode(true);
				break;
				
			case GameEventType.SetMapMode:
				setGPSMode(false);
				break;

			case GameEventType.TogglePlayChannel:
				togglePlayChannel();
				break;
				
			// These event types are accepted with no action.
			case GameEventType.ShareOnFaceBook:
				break;
				
			case GameEventType.SelectApplication:
				break;
				
			case GameEventType.ToggleOfflineMode:
				ToggleOfflineMode();
				break;
			
			case GameEventType.ToggleCreateCacheMode:
				ToggleCreateCacheMode();
				break;				
			}
		}
	}
		
	/// <summary>
	/// Opens the menu
	/// </summary>
	public void OpenLeftMenu() {

		if (_tweening == true)
			return;

		_LeftMenuPanel.ZOrder = 50;

		// The menu is rebuilt only when the application, language or login state has changed since
		// the last build.
		if (IxnoTor.Instance.application_doi != currentApplicationDoi || IxnoTor.Instance.currentLanguage != currentLanguage[this.gameObject.name] || CUser.Instance.IsConnected != currentConnected) {
			// The snapshot is updated before updateMenu, so the next open skips the rebuild unless
			// something changes again.
			currentApplicationDoi = IxnoTor.Instance.application_doi;
			currentConnected = CUser.Instance.IsConnected;
			currentLanguage[this.gameObject.name] = IxnoTor.Instance.currentLanguage;
			updateMenu();			
		}
		
		updateModeButtonState();

		if (TweenShowMenu != null) {
			_tweening = true;
			_BackGround.IsVisible = true;
			TweenShowMenu.Play();
			// endTweening is called after the tween's Length seconds and clears _tweening. The
			// background is made visible before it fades in.
			base.Invoke("endTweening", TweenShowMenu.Length);
			if (TweenShowBackGround != null) 
				TweenShowBackGround.Play();
			_BackGround.IsInteractive = true;
		}
		// The menu counts as open even when there is no Show tween.
		_open = true;
		
		// start touch gesture for swip events
		startGesture();

	}
	
	public void CloseLeftMenu() {
		if (_tweening == true)
			return;
		
		// Closing a menu that is not open does nothing, including leaving the gesture running.
		if (_open) {
			if (TweenHideMenu != null) {
				
				_tweening = true;
				TweenHideMenu.Play();
				base.Invoke("endTweening", TweenHideMenu.Length);
				if (TweenHideBackGround != null) 
					TweenHideBackGround.Play();
				_BackGround.IsInteractive = false;
			}
			_open = false;
			
			// stop touch gesture for swipe events
			stopGesture();
		}
	}
	
	
	public void ToggleLeftMenu() {
		
		if ( _open ) {
			if (_tweening == true)
				return;
			
			CloseLeftMenu();
		}
		else {
			OpenLeftMenu();
		}
	}
	
	/// <summary>
	/// The background is hidden only after the close animation ends, so its fade-out stays visible.
	/// </summary>
	private void endTweening() {
		_tweening = false;
		if (! _open)
			_BackGround.IsVisible = false;
	}
		
		
	/// <summary>
	/// callbacks for touch events
	/// </summary>
	/// <returns>The swipe.</returns>
	private void leftSwipe() {
		CloseLeftMenu();
	}
	
	private CTouchGesture touch = null;
	
	private void startGesture() {
		dragging = false;
		
		// Only one gesture coroutine exists at a time; stopGesture clears touch so the next open
		// starts a new one.
		if ( touch == null) {
			touch = new CTouchGesture(GestureSetting);
			
			StartCoroutine(touch.CheckHorizontalSwipes( 
			       					// left swipe
									leftSwipe,
									// right swipe
				              		delegate() { // do nothing
									},
									// in move
									delegate(float dist) {
										// Moves under 20 units are ignored. Beyond that, the
										// panel's x follows the drag distance directly; for
										// example, dist -80 puts it at x = -80.
										if (Math.Abs(dist)>20) {
											dragging = true;
											_MenuScrollPanel.RelativePosition 
												= new Vector3(dist, _MenuScrollPanel.RelativePosition.y);
										}
									},
									// move ended
									delegate(float dist) {
										// A release snaps or closes the menu only when a real drag
										// happened.
										if (dragging) {
											endSlide();
										}
									}
									)
								)
			;
				              
		}
	}
	
	private void stopGesture() {
		if (touch != null) {
			// StopAllCoroutines stops every coroutine on this component, not only the swipe
			// watcher.
			StopAllCoroutines();
			touch = null;
		}
	}

	private float deltaX;
	private bool dragging = false;

	
	private void endSlide() {
		if (_tweening == true)
			return;

		dragging = false;

		// The menu closes past a quarter of its width. With a width of 300 the threshold is -75,
		// so x = -80 closes it and x = -60 replays Show to snap it back.
		if (_MenuScrollPanel.RelativePosition.x < - _MenuScrollPanel.Width/4) {
			CloseLeftMenu();
		}
		else if (TweenShowMenu != null) { 
			TweenShowMenu.Play();
		}
	}
	
	private float startPositionX;
}
}
