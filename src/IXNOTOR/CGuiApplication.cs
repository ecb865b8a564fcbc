using UnityEngine;
using System.Collections.Generic;
using System;
using EVENTS;

namespace IXNOTOR
{
	/// <summary>
	/// Screen listing the guides as pages, one page per category, each page holding a vertical or
	/// grid list of items.
	/// </summary>
	public class CGuiApplication : CGuiLayout
	{
		private dfPanel mainPanel;
		private dfScrollPanel scrollPages;
		private dfTweenComponentBase TweenShowApplication;
		private dfTweenComponentBase TweenHideApplication;
		public dfButton closeWindow;
		public bool panelOpen = false;
		
		
		public static CGuiApplication Instance;
		
		float pageWidth;
		int nbPage;
		int currentPage;
		dfLabel headerTitle;

		public dfPanel pagePrefab;
		public dfPanel itemPrefab;
		public dfPanel itemPrefab_full;
		private dfScrollPanel pageScroll;
		public bool onePageMode = true;
		private bool fullItem = true;

		/// <summary>
		/// Builds one page sized to the full panel width and the scroll area height; the page's
		/// "Button" shows the category title.
		/// </summary>
		private dfPanel createPage(string name,string title) {
			dfPanel dfp;
			
			dfp= UnityEngine.Object.Instantiate(pagePrefab) as dfPanel;
			
			dfp.Width = mainPanel.Width;
			dfp.Height = scrollPages.Height;
			
			dfButton dfb = dfp.Find<dfButton>("Button");
			dfp.name = name;
			dfb.Text = title;
			return dfp;
		}
		

		/// <summary>
		/// Running ZOrder for items; reset to 0 for each list load, so items stack in arrival
		/// order.
		/// </summary>
		int rank;

		/// <summary>
		/// Builds one item. With fullItem the width is itemSize and the height comes from the
		/// prefab; otherwise the item is a square of itemSize.
		/// </summary>
		private dfPanel createItem( CDataApplication application ,float itemSize = 120) {
			
		
			dfPanel dfp;
			dfWebSprite dfpg ;
			string url;

			if(!fullItem)
				dfp = (dfPanel)GameObject.Instantiate (itemPrefab)as dfPanel;
			else
				dfp = (dfPanel)GameObject.Instantiate (itemPrefab_full)as dfPanel;
			dfp.name = application.doi;

			dfp.Find<dfLabel>("Title").Text = application.title;

			if (fullItem) {
					dfp.Find<dfLabel>("Subtitle").Text = application.subtitle.Replace("\n", string.Empty);

					dfp.Find<dfLabel>("Location").Text = application.location;
		
					dfp.Find<dfLabel>("Author").Text = application.author;

					dfp.Find<dfLabel>("Category").Text = application.category;
		
					string objsprite = "Sprite_" + application.codecategory;
		
					// Only the sprite named after the category code is turned on; an unknown code
					// leaves every category sprite off.
					dfSprite dfsprite = dfp.Find<dfSprite>(objsprite);
					if (dfsprite != null) {
						dfsprite.enabled = true;
					}
		
		
		
						dfpg = dfp.Find<dfWebSprite>("IconBackground");
						dfpg.Width = itemSize;
						url = WebController.GetApplicationIconBackgroundURL(application.doi, (int)dfpg.Width, (int)dfpg.Height);
						dfpg.URL = url;
					}
					
				// Copies the guide's public fields and properties onto a component of the item, so
				// SelectApplication can rebuild the guide from the clicked control.
				CDataMonoApplication dma = dfp.gameObject.AddComponent<CDataMonoApplication>();
			dma.Init<CDataApplication,CDataMonoApplication>(application);


			if (fullItem) {
				dfp.Width = itemSize;
			} else {
				dfp.Height = dfp.Width = itemSize;
			}

			dfp.ZOrder = rank++;
		
			// The picture URL is taken after the resize, so the requested size matches the final
			// sprite size.
			dfpg = dfp.Find<dfWebSprite>("Picture");

			url = WebController.GetApplicationIconURL(application.doi, (int)dfpg.Width, (int)dfpg.Height);
			dfpg.URL = url;

			// The prefab's click binding is retargeted to this screen's SelectApplication; an item
			// without a binding can't be clicked.
			dfEventBinding eb = dfp.GetComponent<dfEventBinding> ();
			if (eb != null) {
				eb.Unbind ();
				eb.DataTarget.Component = this;
				eb.DataTarget.MemberName = "SelectApplication";
				eb.Bind ();
				}

			return dfp;
			}
		
		/// <summary>
		/// Maps category id to page number; the page panel is found again later by the name "Page "
		/// + number.
		/// </summary>
		Dictionary<uint,int> pageList;
		
		public void loadPages() {

			mainPanel.ZOrder = 55;
			CGui.ixnoTor.SelectApplicationMode = true;
			// The pages are built once; later openings only turn selection mode on again.
			if (pageList.Count == 0)
				CApplication.Instance.listApplication(new ApplicationResultDelegate(populateApplicationListDelegate));
			
		}

		/// <summary>
		/// A reported error aborts before any page is built. Items are grouped by categoryId, and a
		/// page is made the first time an id is seen.
		/// </summary>
		private void populateApplicationListDelegate(string action , List<CDataApplication> applications) {
			if (guiError.CheckAndDisplayError(action))
				return;
			
			bool bCategory = true;
			dfPanel dfp = null;
			dfScrollPanel dfs = null;

			float dfitemSize = 120;

			rank = 0;
		
			foreach(CDataApplication application in applications) {
				
				
				// nbPage still grows in onePageMode for categories that get no page. Such items
				// take the else branch only if their id was stored, so they go into the last
				// created page through dfp/dfs.
				if (!pageList.ContainsKey(application.categoryId)) {
					nbPage ++;
					
					// In onePageMode only the first category opens a page; afterwards bCategory is
					// false.
					if ((onePageMode && bCategory!=false) || !onePageMode) {
						pageList[application.categoryId] = nbPage;
						dfp = createPage("Page "+nbPage,application.category);
						scrollPages.AddControl (dfp);
						
						dfp.ZOrder = nbPage;
						
						dfs = dfp.Find<dfScrollPanel> ("PageItems");

						if (fullItem) {
							// Full items fill the page width less the horizontal padding and stack
							// in one column.
							dfitemSize = dfs.Width - dfs.ScrollPadding.horizontal;

							dfs.FlowDirection = dfScrollPanel.LayoutDirection.Vertical;
							dfs.WrapLayout = false;
						} else {

							float largeur = dfs.Width - dfs.ScrollPadding.horizontal;
						
							// Grid mode: 120 px items with 10 px gaps. Below 4 per row, items
							// shrink to 100 px. Example: 480 px wide gives 3 at 120, then 4 at
							// 100.
							int moreItem = (int)(largeur / (120 + 10));

							if (moreItem<4) {

								dfitemSize = 100;
								moreItem = (int)(largeur / (dfitemSize + 10));

							}

							// Leftover width is split in half to centre the row. Example: 480 -
							// 4*110 = 40, so 20, plus 20 gives a left padding of 40.
							int nah = (int)((largeur - moreItem * (dfitemSize + 10)) / 2);

							dfs.ScrollPadding.left = nah+20;
						}
				}
					// add page header
					if (bCategory) {
						headerTitle.Text = CTextResources.Instance.getLabel(LabelID.HEADER_APPLICATION);
						bCategory = false;
					}

				} else {
					dfp = scrollPages.Find<dfPanel>("Page "+pageList[application.categoryId]);
					dfs = dfp.Find<dfScrollPanel>("PageItems");

				}







				// dfs is the page of this category, or the page made last if the category got
				// none.
				dfs.AddControl (createItem (application, dfitemSize));
				// Create Item

			}
		
		}
		
		/// <summary>
		/// Sizes the panel to the screen and takes the "Show"/"Hide" tweens from this object.
		/// pageList must exist before loadPages runs.
		/// </summary>
		void Start () {
			Instance = this;
			
			// get mainPanel for gui
		
			mainPanel = base.gameObject.GetComponent<dfPanel>();
			mainPanel.ZOrder = 55;
			
			headerTitle = mainPanel.Find<dfLabel>("HeaderTitle");
			
			// get page panel for gui
			scrollPages = mainPanel.Find<dfScrollPanel>("Pages");
			
			closeWindow.enabled = false;
			
			mainPanel.RelativePosition = new Vector2(0f, 0f);
			
			Vector2 screensize = CGui.dfGui.GetScreenSize();
			mainPanel.Width = screensize.x;
			mainPanel.Height = screensize.y;
			
			scrollPages.ScrollPosition.Set(screensize.x,0);
			
			// position for display page
			pageWidth = screensize.x;

			nbPage = 0;
			currentPage = 1;
			
			
			pageList = new Dictionary<uint, int>();
	
			foreach (dfTweenComponentBase tc in GetComponents<dfTweenComponentBase>()) {
						if (tc.TweenName == "Show") {
							TweenShowApplication = tc;
						}
						if (tc.TweenName == "Hide") {
							TweenHideApplication = tc;
						}
					}
					// dispatch message
			EVENTS.CEvents.instance.AddListener<EVENTS.GameEvent>(DispatchEvent);
		}
		
		
	
private bool playScrollPage = false;
/// <summary>
/// Page snapping is deferred to the next frame. The header follows the page title only when there
/// are several pages.
/// </summary>
public void Update() {
				if (playScrollPage) {
						
						dfControl control = scrollPages.Find<dfControl> ("Page " + currentPage);
						scrollPages.ScrollIntoView (control);
						playScrollPage = false;
						dfButton tb  = control.Find<dfButton> ("Button");

						if (!onePageMode)
								headerTitle.Text = tb.Text;
					}
			}
		
		void samePage() {
			
			playScrollPage = true;
		}
		
		
		/// <summary>
		/// Pages run from 1 to nbPage; moves past either end are ignored.
		/// </summary>
		void nextPage() {
			if (currentPage != nbPage) {
				playScrollPage = true;
			 	currentPage ++;
			}
		}
		
		void previousPage() {
			if (currentPage != 1) {
				playScrollPage = true;
					currentPage --;
				}
		}
		
		
		bool scrolling=false;
		float currentScrollPosition;
		int direction;
		/// <summary>
		/// A drag longer than 20 px sets the direction; shorter drags count as no scroll. The
		/// direction is recorded only while the drag that OnDragStart started goes on.
		/// </summary>
		public void OnScrollPositionChanged(dfControl control, Vector2 scrollPosition) {
			if (scrolling && !playScrollPage) {
					float _xpos = scrollPosition.x - currentScrollPosition;
					if (Mathf.Abs (_xpos) > 20)
							direction = _xpos > 0 ? SCROLL_LEFT : SCROLL_RIGHT;
					else
							direction = NO_SCROLL;
			} 
		}
		
		
		private const int SCROLL_LEFT = 1;
		private const int SCROLL_RIGHT = -1;
		private const int NO_SCROLL = 0;
		
		/// <summary>
		/// Releasing the pointer always snaps back to the current page, so a drag never leaves the
		/// view between pages.
		/// </summary>
		public void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent) {
			
			// scrolling 	
			if (!playScrollPage) {
				samePage();
		    }
		}
		public void OnDragStart(dfControl control, dfDragEventArgs dragEvent) {
			
			// scrolling 	
			
				if (!playScrollPage) {
					if (!onePageMode) {
						scrolling = true;
						currentScrollPosition = scrollPages.ScrollPosition.x;
					}
				}
			
		}
		
		
		
		/// <summary>
		/// Reacts only to events whose target equals this class's name.
		/// </summary>
		public void DispatchEvent(EVENTS.GameEvent e)  {
			
			if (e.target == this.GetType().Name)
				switch (e.gameEvent) {
				case EVENTS.GameEventType.Open: openApplicationPanel(); break;
				case EVENTS.GameEventType.Close: closeApplicationPanel(); break;
				}
		}
		
		// From GAMES EVENTS
		public void SelectApplication( dfControl control, dfMouseEventArgs mouseEvent) {
			
			// Select Application DOI
			CDataApplication c = new CDataApplication();
			// Rebuilds the guide from the data component that createItem added. The text reload
			// counter changes before the local texts load.
			CApplication.CurrentApplication = c.Init<CDataMonoApplication,CDataApplication>(control.GetComponent<CDataMonoApplication>());
			
			CGui.ixnoTor.application_doi = CApplication.CurrentApplication.doi;
			IxnoTor.Instance.GetComponent<CGuiChannelSelector>().GoToHighlightChannel();
			IxnoTor.Instance.reloadTextRessource ++;

			CTextResources.Instance.LoadLocal(IxnoTor.Instance.currentLanguage);
			if (!CApplication.isAutoOpenLeftMenu) 
				EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.Close, "CGuiLeftMenu"));

			if (CApplication.isDisplayPad)
				EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.showNavigationPad, "CLayoutFooter"));
			else
				EVENTS.CEvents.instance.Raise(new EVENTS.GameEvent(EVENTS.GameEventType.hideNavigationPad, "CLayoutFooter"));
			closeApplicationPanel();
			
		}
		
		public void openApplicationPanel() {
			panelOpen = true;
			
			mainPanel.ZOrder = 55;
			closeWindow.enabled = true;

			if (onePageMode)
				headerTitle.Text = CTextResources.Instance.getLabel(LabelID.HEADER_APPLICATION) ;
			
			TweenShowApplication.Play();
		}
		
		/// <summary>
		/// Also ends selection mode, which loadPages turned on.
		/// </summary>
		public void closeApplicationPanel() { 
			panelOpen = false;
			CGui.ixnoTor.SelectApplicationMode = false;
			 TweenHideApplication.Play();
		}
	
	}
}
