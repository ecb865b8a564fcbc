/*
 * Runs full-screen dialog panels on one stack shared by every dialog. Start settles which panel
 * this dialog drives, instancing a prefab when needed, then calls the subclass Init and subscribes
 * to orientation changes and game events. OpenPanel shows the panel, moves the previous top aside,
 * pushes the panel and raises the input level and draw order. ClosePanel removes the panel's
 * entry, brings back the panel below when the closed one was on top, hides it after any "Hide"
 * tween and lowers the level. The Escape key, a left swipe, or a drag past a quarter of the width
 * closes the top panel. The stack exists only once some dialog's Start has run, so opening,
 * closing and Update depend on that.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using EVENTS;

namespace IXNOTOR
{
	public abstract class CGuiDialog : CGui
	{
		private int countListener = 0;
		/// <summary>
		/// Start swaps this for the instantiated prefab, or for this component's own object when it
		/// is left null.
		/// </summary>
		public GameObject goPanel         = null;
		/// <summary>
		/// Shared by every dialog; the first dialog to start makes it and later ones keep it.
		/// </summary>
		private static List<GameObject>		goStack;
		private float						lastScreenWidth = 0;
		public CNavigControl navigControl = null;
		protected dfPanel navigPanel      = null;
		protected dfSprite nextPage       = null;
		protected dfSprite previousPage   = null;
		public bool GestureEnabled = true;
		protected bool draggingEnable = true;
		/// <summary>
		/// Added to the input level to give an opened panel its ZOrder; when the level goes from 0
		/// to 1 the panel gets 501.
		/// </summary>
		public static int depthOffset = 500;
		/// <summary>
		/// One settings object, static, used by every dialog's swipe watcher.
		/// </summary>
		private static CTouchGesture.GestureSettings GestureSetting = new CTouchGesture.GestureSettings();
		private int currentpage = 1;
		public int CurrentPage
		{
			get {return currentpage;}
			set {currentpage = value;}
		}
		private int nbpage = 1;
		public int NbPage
		{
			get {return nbpage;}
			set {nbpage = value;}
		}
		/// <summary>
		/// Setting both counters to 1 makes UpdateNavigControl hide the navigation panel.
		/// </summary>
		public void ResetNavigControl()
		{
			if (navigControl != null)
			{
				navigControl.nbpage = navigControl.currentpage = 1;
				UpdateNavigControl();
			}
		}
		/// <summary>
		/// Reads navigControl's own counters, not CurrentPage or NbPage; on page 1 of 3, previous
		/// is off and next is on.
		/// </summary>
		public void UpdateNavigControl()
		{
			if (navigControl != null)
			{
			if (navigControl.nbpage > 1)
			{
			navigPanel.enabled = true;
			previousPage.enabled = (navigControl.currentpage > 1);
			nextPage.enabled     = (navigControl.currentpage < navigControl.nbpage);
			}
			else
			{
			navigPanel.enabled = false;
			}
			}
		}
		/// <summary>
		/// Computes the size and position of dialog panel.
		/// </summary>
		public virtual void computeSizeAndPosition()
		{
			computeSizeAndPosition(goPanel);
		}

		/// <summary>
		/// Computes the size and position of sub dialog panel. N.B : Commun part of all CGUIDialog only call the good function
		/// </summary>
		/// <param name='go'>
		/// goPanel.
		/// </param>
		public virtual void computeSizeAndPosition(GameObject go)
		{
			if (go.activeInHierarchy == false)
				return;
			dfPanel     panel;

			panel = go.GetComponent<dfPanel>();
			panel.Size = dfGui.GetScreenSize();

			dfPanel childPanel = panel.Find<dfPanel>("Container");
			if (childPanel != null)
			{
				childPanel.Width  = panel.Width;
				childPanel.Height = panel.Height;
				childPanel.RelativePosition = new Vector2(0, 0);
			}
		}

		/// <summary>
		/// Moves the panel to (-2, -2) and grows it by 4 each way, so it overhangs every screen
		/// edge by 2, then deactivates it until opened.
		/// </summary>
		public void InitPanel(GameObject go)
		{
			dfPanel panel = go.GetComponent<dfPanel>();
			
			if (panel != null)
			{
				Vector3 pos = panel.RelativePosition;
				pos.x = -2;
				pos.y = -2;
				panel.RelativePosition = pos;
				panel.Width  += (2 * 2);
				panel.Height += (2 * 2);
			}
			
			go.SetActive (false);
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		private void Start()
		{
			if (goStack == null)
				goStack = new List<GameObject>();
			lastScreenWidth = Screen.width;
			
			/* Ajout et initialisation de l'item de la stack */
			if (goPanel != null)
			{
				// A panel already active, or the one named "UserResourcesPanel", is used in place;
				// any other is treated as a prefab and instantiated.
				if (goPanel.activeInHierarchy || goPanel.name == "UserResourcesPanel")
				{
					InitPanel(goPanel);
				}
				else
				{					
					dfControl panelInstance = dfGui.AddPrefab(goPanel);
					panelInstance.Size = dfGui.GetScreenSize();
					// Later opens and closes must act on the instance, not on the prefab.
					goPanel = panelInstance.transform.gameObject;
					InitPanel (goPanel);
				}
			}else 
			{
				// With no panel assigned the dialog's own object is the panel; an inactive one is
				// left without InitPanel.
				goPanel = gameObject;
				if (goPanel.activeInHierarchy)
				{
					dfPanel panel = goPanel.GetComponent<dfPanel>();
					panel.Size = dfGui.GetScreenSize();
					InitPanel (goPanel);
				}
			}
			// Runs after goPanel is settled, so subclasses can look up controls inside it.
			Init();
			CGuiCameraHelper.Instance.OnOrientationChanged += new OnOrientationChangedEvent(computeSizeAndPosition);
			// Register events.
			EVENTS.CEvents.instance.AddListener<EVENTS.GameEvent>(DispatchEvent);
		}
		private void OnDestroy()
		{
			EVENTS.CEvents.instance.RemoveListener<EVENTS.GameEvent>(DispatchEvent);
		}
		public abstract void Init();
		/// <summary>
		/// Use for calling function by event in all GUIDialog
		/// </summary>
		/// <param name="e"> IXNOTOR.EVENTS.GameEvent </param>
		public virtual void DispatchEvent(EVENTS.GameEvent e)
		{
			// Events match on the concrete class's short name; other event types are ignored.
			if (e.target  == GetType().Name)
			{
				switch (e.gameEvent)
				{
				case GameEventType.Open		: OpenPanel();break;
				case GameEventType.Close	: ClosePanel();break;
				}
			}
		}

		private void Update()
		{
			// The back key always closes the top of the stack, whichever dialog owns it, and is then
			// used up so that no other dialog closes a second panel for the same press.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				int count = goStack.Count();
				if (count > 0){
					ClosePanel(goStack[count - 1]);
					Input.ResetInputAxes();
				}
			}
		}

		void updateSize (GameObject go)
		{
			dfPanel panel = go.GetComponent<dfPanel>();
			panel.RelativePosition = new Vector3(0, 0, 0);
		}

		/// <summary>
		/// Opens the panel.
		/// </summary>
		/// <returns><c>true</c>, if panel was opened, <c>false</c> otherwise.</returns>
		public bool OpenPanel()
		{
			return OpenPanel(null);
		}
		/// <summary>
		/// An already active panel returns false and changes nothing, including the stack and input
		/// level.
		/// </summary>
		public bool OpenPanel(GameObject goOther)
		{
			GameObject go = goOther == null ? goPanel : goOther;
			if (go.activeInHierarchy == false){
				IxnoTor.MapInputLevel ++;
				Show(go);
				computeSizeAndPosition(go);
				int count = goStack.Count();
				if (count > 0)
				{
					// A previous top with a "Hide" tween plays it and is moved to x = -1500; one
					// without stays where it is under the new panel.
					dfPanel prev = goStack[count - 1].GetComponent<dfPanel>();
					if (playHideTween(goStack[count - 1]) == true)
					{
						prev.RelativePosition = new Vector3(-1500, 0, 0);
					}
				}

				//Add to stack.
				goStack.Add(go);
				dfPanel current = go.GetComponent<dfPanel>();
				// Tying ZOrder to the raised level draws later panels over earlier ones.
				current.ZOrder = IxnoTor.MapInputLevel + depthOffset;
				CGui.ixnoTor.EditMode = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// With a stack [A, B, C], closing B leaves [A, C] with C still shown, while closing C
		/// leaves [A, B] and brings B back. A panel not on the stack is only hidden, and the input
		/// level is left alone.
		/// </summary>
		public void ClosePanel(GameObject goOther = null)
		{
			GameObject go = goOther == null ? goPanel : goOther;

			// Only the closed panel's own entry is removed; the panel below is shown again only when
			// the closed one was the top.
			int index = goStack.LastIndexOf(go);
			int count = goStack.Count();
			if (index >= 0)
			{
				goStack.RemoveAt(index);
				count--;
				if (count > 0 && index == count)
				{
					dfPanel prev = goStack[count - 1].GetComponent<dfPanel>();
					if (playTweenShow(goStack[count - 1]) == false)
					{
						prev.RelativePosition = new Vector3(0, 0, 0);
					}
					// Turning the component off and on runs its OnDisable and OnEnable again.
					prev.enabled = false;
					prev.enabled = true;
				}
			}
			// The hide runs as a coroutine on this dialog, so deactivation waits for the tween.
			if (go.activeSelf){
				StartCoroutine(Hide(go));
			}
			// Only a panel that was on the stack lowers the input level, held at zero; edit mode
			// stays on while any level is open.
			if (index >= 0 && IxnoTor.MapInputLevel > 0) {
				IxnoTor.MapInputLevel --;
			}
			CGui.ixnoTor.EditMode = IxnoTor.MapInputLevel != 0;
		}

		/// <summary>
		/// Linear scan returning the first control whose doi matches, or null; each control must
		/// carry a CDataMonoGeoSound.
		/// </summary>
		public static dfControl SearchGeoSoundControl(dfScrollPanel scrollPanel, string doi)
		{
			for (int i = 0; i < scrollPanel.Controls.Count; i ++)
			{
				CDataMonoGeoSound data = scrollPanel.Controls[i].GetComponent<CDataMonoGeoSound>();
				if (data.doi == doi)
				{
					return scrollPanel.Controls[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Same scan, matched on userdoi; each control must carry a CDataMonoUser.
		/// </summary>
		public static dfControl SearchContactControl(dfScrollPanel scrollPanel, string doi)
		{
			for (int i = 0; i < scrollPanel.Controls.Count; i ++)
			{
				CDataMonoUser data = scrollPanel.Controls[i].GetComponent<CDataMonoUser>();
				if (data.userdoi == doi)
				{
					return scrollPanel.Controls[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Children are gathered first so the transform is not altered while being walked; Unity's
		/// Destroy takes effect at the end of the frame.
		/// </summary>
		public static void clearScrollPanel (dfScrollPanel scrollPanel)
		{
			List<GameObject> objs = new List<GameObject>();
			foreach (Transform child in scrollPanel.transform) {
				objs.Add(child.gameObject);
			}
			
			objs.ForEach(child => UnityEngine.Object.Destroy(child) );
		}
		/// <summary>
		/// Row i goes to y = i times its own height, so rows of height 40 land at 0, 40 and 80.
		/// </summary>
		public static void UpdateScrollPanelPosition(dfScrollPanel scrollPanel)
		{
			for (int i = 0; i < scrollPanel.Controls.Count; i ++)
			{
				scrollPanel.Controls[i].RelativePosition = new Vector3(0, i * scrollPanel.Controls[i].Height);
			}
		}
		/// <summary>
		/// Searchs the dfControl's child in the element name.
		/// </summary>
		/// <returns>The control.</returns>
		/// <param name='goOther'>Go other.</param>
		/// <param name='name'>Name.</param>
		protected dfControl findControl(GameObject goOther, string name)
		{
			GameObject go = goOther == null ? goPanel : goOther;
			
			// The panel's own controls and its children are searched first, then those under this
			// component's object, and the first name match is returned.
			return go.GetComponentsInChildren<dfControl>().Concat(
				GetComponentsInChildren<dfControl>()).Where(
					(component) => component.name == name).FirstOrDefault();
			
		}
		/// <summary>
		/// Text is refreshed only when the panel's recorded language differs from the current one
		/// or the reload marker changed. Then each button, label and rich label whose name is keyed
		/// under the panel's name gets its text from CLabel, and the language is recorded. Panels
		/// absent from currentLanguage are never refreshed.
		/// </summary>
		public void updateLocalizedData(GameObject go)
		{
			if (currentLanguage != null && currentLanguage.ContainsKey(go.name))
			{
				if (currentLanguage[go.name] != IxnoTor.Instance.currentLanguage || reloadTextRessource != IxnoTor.Instance.reloadTextRessource)
				{
					reloadTextRessource = IxnoTor.Instance.reloadTextRessource;
					// buttons
					if (ListDfButtons != null && ListDfButtons.ContainsKey(go.name))
					{
						dfButton[] buttons = go.GetComponent<dfPanel>().GetComponentsInChildren<dfButton>();
						foreach (dfButton button in buttons)
						{
							if (ListDfButtons[go.name].ContainsKey(button.name))
							{
								button.Text = CLabel.getLabel(ListDfButtons[go.name][button.name]);
							}
						}
					}
					// labels
					if (ListDfLabels != null && ListDfLabels.ContainsKey(go.name))
					{
						dfLabel[] labels = go.GetComponent<dfPanel>().GetComponentsInChildren<dfLabel>();
						foreach (dfLabel label in labels)
						{
							if (ListDfLabels[go.name].ContainsKey(label.name))
							{
								label.Text = CLabel.getLabel(ListDfLabels[go.name][label.name]);
							}
						}
					}
					if (ListDfRichLabels != null && ListDfRichLabels.ContainsKey(go.name))
					{
						dfRichTextLabel[] labels = go.GetComponent<dfPanel>().GetComponentsInChildren<dfRichTextLabel>();
							foreach (dfRichTextLabel label in labels)
						{
							if (ListDfRichLabels[go.name].ContainsKey(label.name))
						{
							label.Text = CLabel.getLabel(ListDfRichLabels[go.name][label.name]);
						}
					}
					}
					currentLanguage[go.name] = IxnoTor.Instance.currentLanguage;
				}
			}
		}
		protected IEnumerator Hide(GameObject go)
		{
			// Deactivation waits for the "Hide" tween's length; without the tween it happens at
			// once.
			dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase>().FirstOrDefault((i) => i.TweenName == "Hide");
			if (tween != null)
			{
				tween.Play();
                yield return new WaitForSeconds(tween.Length);
			}
			if (GestureEnabled)
			{
				stopGesture();
			}
			go.SetActive(false);
		}
		/// <summary>
		/// Returns true only when a "Hide" tween exists and was started; it does not wait for it.
		/// </summary>
		protected bool playHideTween(GameObject go)
		{
		  	dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase>().FirstOrDefault((i) => i.TweenName == "Hide");
			if (tween != null)
			{
				tween.Play();
				return true;
			}
			return false;
		}
		protected void Show(GameObject go = null)
		{
			go.SetActive(true);
			dfPanel panel = go.GetComponent<dfPanel>();
			// The panel starts one width off to the left; a "Show" tween is expected to bring it
			// in, otherwise it snaps to the origin.
			panel.RelativePosition = new Vector3(-panel.Width, 0, 0);
			// Drags move whichever panel this dialog showed last.
			_dragPanel = panel;
			if (GestureEnabled)
			{
				startGesture();
			}
			updateLocalizedData(go);
			go.GetComponent<dfPanel>().BringToFront();
			dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase>().FirstOrDefault((i) => i.TweenName == "Show");
			if (tween != null)
			{
				tween.Play();
				return ;
			}
			else
			{
				panel.RelativePosition = new Vector3(0, 0, 0);
			}
		}

		protected bool playTweenShow(GameObject go)
		{
			dfTweenComponentBase tween = go.GetComponents<dfTweenComponentBase>().FirstOrDefault((i) => i.TweenName == "Show");
			if (tween != null)
			{
				tween.Play();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Closes the top of the shared stack, which may belong to another dialog.
		/// </summary>
		private void leftSwipe()
		{
			if (draggingEnable == false)
				return;
			int count = goStack.Count();
			if (count > 0){
				ClosePanel(goStack[count - 1]);
			}
		}

		private void startGesture() {
			if (draggingEnable == false)
				return;
			_dragging = false;
			// One watcher per dialog, so a second call while it runs does nothing. A drag beyond
			// 20 units moves the panel by the drag distance, and a release after such a drag calls
			// endSlide.
			if (touch == null)
			{
				touch = new CTouchGesture(GestureSetting);
				touchRoutine = StartCoroutine (touch.CheckHorizontalSwipes (leftSwipe, delegate() {}, (float dist) => {
					if (Math.Abs(dist) > 20) {
						_dragging = true;
						_dragPanel.RelativePosition = new Vector3(dist, _dragPanel.RelativePosition.y);
					}
				}, (float dist) => {
					if (_dragging)
						endSlide ();
				}));
			}
		}

		private void stopGesture()
		{
			if (touch != null)
			{
				// Only the swipe watcher is stopped, so hides that are still waiting go on.
				StopCoroutine(touchRoutine);
				touch = null;
			}
		}
		private void endSlide () {
			_dragging = false;
			// Closing needs a drag past a quarter of the width: at width 800, x must fall below
			// -200; otherwise the "Show" tween slides it back.
			if (_dragPanel.RelativePosition.x < - _dragPanel.Width / 4.0) {
				ClosePanel (_dragPanel.gameObject);
			} else {
				playTweenShow (_dragPanel.gameObject);
			}
		}
		dfPanel 	_dragPanel	= null;
		bool 		_dragging 	= false;
		CTouchGesture touch = null;
		Coroutine touchRoutine = null;
		private float startPositionX = 0;
	}
}
