/*
 * Shows a full-screen panel that lists applications grouped into pages by category and lets the
 * user pick one. Start caches the child controls, sizes the panel to the screen, finds the Show
 * and Hide tweens and subscribes to game events. loadPages requests the list once; the callback
 * creates one item per application from a prefab and adds a CDataMonoApplication copy of its data.
 * Clicking an item rebuilds that data into CApplication.CurrentApplication, reloads texts, raises
 * menu and footer events and closes the panel. Page scrolling is deferred: handlers set
 * playScrollPage and Update performs the scroll.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using EVENTS;

namespace IXNOTOR
{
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
		/// <summary>
		/// nbPage counts every distinct category seen, even ones that got no page in onePageMode;
		/// currentPage stays between 1 and nbPage through nextPage and previousPage.
		/// </summary>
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
		/// The page fills the panel width and the scroll area height, so each page takes one
		/// screen; the name "Page n" is how Update and later items find it again, and the prefab
		/// must contain a child "Button".
		/// </summary>
		private dfPanel createPage(string name,string title) {
			dfPanel page;
			
			page= UnityEngine.Object.Instantiate(pagePrefab) as dfPanel;
			
			page.Width = mainPanel.Width;
			page.Height = scrollPages.Height;
			
			dfButton pageButton = page.Find<dfButton>("Button");
			page.name = name;
			pageButton.Text = title;
			return page;
		}
		

		/// <summary>
		/// rank gives each created item a rising ZOrder and is reset to 0 at the start of each
		/// population.
		/// </summary>
		int rank;

		private dfPanel createItem( CDataApplication application ,float itemSize = 120) {
			
		
			dfPanel item;
			dfWebSprite sprite ;
			string url;

			if(!fullItem)
				item = GameObject.Instantiate (itemPrefab)as dfPanel;
			else
				item = GameObject.Instantiate (itemPrefab_full)as dfPanel;
			item.name = application.doi;

			item.Find<dfLabel>("Title").Text = application.title;

			if (fullItem) {
					item.Find<dfLabel>("Subtitle").Text = application.subtitle.Replace("\n", string.Empty);

					item.Find<dfLabel>("Location").Text = application.location;
		
					item.Find<dfLabel>("Author").Text = application.author;

					item.Find<dfLabel>("Category").Text = application.category;
		
					// For example, a codecategory of "3" enables the child "Sprite_3"; when no
					// child has that name, no category sprite is enabled.
					string spriteName = "Sprite_" + application.codecategory;
		
					dfSprite categorySprite = item.Find<dfSprite>(spriteName);
					if (categorySprite != null) {
						categorySprite.enabled = true;
					}
		
		
		
						sprite = item.Find<dfWebSprite>("IconBackground");
						sprite.Width = itemSize;
						// The background image is requested at the sprite's size after its width
						// was set to itemSize.
						url = WebController.GetApplicationIconBackgroundURL(application.doi, (int)sprite.Width, (int)sprite.Height);
						sprite.URL = url;
					}
					
				// Init copies the application's public fields and properties with matching names
				// onto this component, so SelectApplication can rebuild the data from the clicked
				// control alone.
				CDataMonoApplication monoData = item.gameObject.AddComponent<CDataMonoApplication>();
			monoData.Init<CDataApplication,CDataMonoApplication>(application);


			if (fullItem) {
				item.Width = itemSize;
			} else {
				// Compact items are square; full items keep the prefab height.
				item.Height = item.Width = itemSize;
			}

			item.ZOrder = rank++;
		
			sprite = item.Find<dfWebSprite>("Picture");

			url = WebController.GetApplicationIconURL(application.doi, (int)sprite.Width, (int)sprite.Height);
			sprite.URL = url;

			// Points the item's click binding at this component's SelectApplication; an item
			// without a dfEventBinding is shown but does nothing when clicked.
			dfEventBinding binding = item.GetComponent<dfEventBinding> ();
			if (binding != null) {
				binding.Unbind ();
				binding.DataTarget.Component = this;
				binding.DataTarget.MemberName = "SelectApplication";
				binding.Bind ();
				}

			return item;
			}
		
		/// <summary>
		/// Maps a categoryId to its page number; it is empty until the first population, which is
		/// why loadPages treats Count == 0 as not built yet.
		/// </summary>
		Dictionary<uint,int> pageList;
		
		public void loadPages() {

			mainPanel.ZOrder = 55;
			CGui.ixnoTor.SelectApplicationMode = true;
			// The pages are built once; later openings only turn selection mode on again.
			if (pageList.Count == 0)
				CApplication.Instance.listApplication(new ApplicationResultDelegate(populateApplicationListDelegate));
			
		}

		private void populateApplicationListDelegate(string action , List<CDataApplication> applications) {
			// On an error the callback returns before building anything, so pageList stays empty
			// and the next loadPages asks again.
			if (guiError.CheckAndDisplayError(action))
				return;
			
			// bCategory stays true until the first new category, so in onePageMode only the first
			// category gets a page.
			bool bCategory = true;
			dfPanel page = null;
			dfScrollPanel pageItems = null;

			float dfitemSize = 120;

			rank = 0;
		
			foreach(CDataApplication application in applications) {
				
				
				// nbPage still grows in onePageMode for categories that get no page. Such items
				// take the else branch only if their id was stored, so they go into the last
				// created page through page/pageItems.
				if (!pageList.ContainsKey(application.categoryId)) {
					nbPage ++;
					
					// This reduces to !onePageMode || bCategory.
					if ((onePageMode && bCategory!=false) || !onePageMode) {
						pageList[application.categoryId] = nbPage;
						page = createPage("Page "+nbPage,application.category);
						scrollPages.AddControl (page);
						
						page.ZOrder = nbPage;
						
						pageItems = page.Find<dfScrollPanel> ("PageItems");

						if (fullItem) {
							// Full items span the inner width and flow vertically without
							// wrapping, so each item takes one row.
							dfitemSize = pageItems.Width - pageItems.ScrollPadding.horizontal;

							pageItems.FlowDirection = dfScrollPanel.LayoutDirection.Vertical;
							pageItems.WrapLayout = false;
						} else {

							float largeur = pageItems.Width - pageItems.ScrollPadding.horizontal;
						
							// With 600 px, 600 / 130 gives 4 items of 120; with 450 px, 3 is below
							// 4, so the size drops to 100 and 450 / 110 gives 4.
							int itemsPerRow = (int)(largeur / (120 + 10));

							if (itemsPerRow<4) {

								dfitemSize = 100;
								itemsPerRow = (int)(largeur / (dfitemSize + 10));

							}

							// Centers the row: with 600 px, (600 - 4 * 130) / 2 = 40, so the left
							// padding becomes 60; with 450 px, (450 - 4 * 110) / 2 = 5, so it
							// becomes 25.
							int sideMargin = (int)((largeur - itemsPerRow * (dfitemSize + 10)) / 2);

							pageItems.ScrollPadding.left = sideMargin+20;
						}
				}
					// add page header
					if (bCategory) {
						headerTitle.Text = CTextResources.Instance.getLabel(LabelID.HEADER_APPLICATION);
						bCategory = false;
					}

				} else {
					// Later items of a known category find their page again by its "Page n" name.
					page = scrollPages.Find<dfPanel>("Page "+pageList[application.categoryId]);
					pageItems = page.Find<dfScrollPanel>("PageItems");

				}







				// pageItems is on the page of this category, or the page made last if the category got
				// none.
				pageItems.AddControl (createItem (application, dfitemSize));
				// Create Item

			}
		
		}
		
		/// <summary>
		/// Must run before loadPages, since pageList is created here.
		/// </summary>
		void Start () {
			Instance = this;
			
			// get mainPanel for gui
		
			mainPanel = base.gameObject.GetComponent<dfPanel>();
			mainPanel.ZOrder = 55;
			
			headerTitle = mainPanel.Find<dfLabel>("HeaderTitle");
			
			// get page panel for gui
			scrollPages = mainPanel.Find<dfScrollPanel>("Pages");
			
			// The close button stays disabled until openApplicationPanel.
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
	
			// Both a "Show" and a "Hide" tween must exist on this GameObject, or opening and
			// closing the panel throws.
			foreach (dfTweenComponentBase tween in GetComponents<dfTweenComponentBase>()) {
						if (tween.TweenName == "Show") {
							TweenShowApplication = tween;
						}
						if (tween.TweenName == "Hide") {
							TweenHideApplication = tween;
						}
					}
					// dispatch message
			EVENTS.CEvents.instance.AddListener<EVENTS.GameEvent>(DispatchEvent);
		}
		
		
	
private bool playScrollPage = false;
/// <summary>
/// Performs the deferred scroll once, bringing "Page currentPage" into view; with several pages,
/// the header shows that page's button title.
/// </summary>
public void Update() {
				if (playScrollPage) {
						
						dfControl control = scrollPages.Find<dfControl> ("Page " + currentPage);
						scrollPages.ScrollIntoView (control);
						playScrollPage = false;
						dfButton pageButton  = control.Find<dfButton> ("Button");

						if (!onePageMode)
								headerTitle.Text = pageButton.Text;
					}
			}
		
		/// <summary>
		/// Snaps back to the current page, for example after a drag that did not change page.
		/// </summary>
		void samePage() {
			
			playScrollPage = true;
		}
		
		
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
		/// A change over 20 px sets a direction: from 1000 to 1030 gives SCROLL_LEFT, from 1000 to
		/// 990 gives NO_SCROLL.
		/// </summary>
		public void OnScrollPositionChanged(dfControl control, Vector2 scrollPosition) {
			if (scrolling && !playScrollPage) {
					float scrollDelta = scrollPosition.x - currentScrollPosition;
					if (Mathf.Abs (scrollDelta) > 20)
							direction = scrollDelta > 0 ? SCROLL_LEFT : SCROLL_RIGHT;
					else
							direction = NO_SCROLL;
			} 
		}
		
		
		private const int SCROLL_LEFT = 1;
		private const int SCROLL_RIGHT = -1;
		private const int NO_SCROLL = 0;
		
		public void OnMouseUp(dfControl control, dfMouseEventArgs mouseEvent) {
			
			// scrolling 	
			if (!playScrollPage) {
				samePage();
		    }
		}
		/// <summary>
		/// Drags are tracked only with several pages, and the start position is recorded for
		/// OnScrollPositionChanged.
		/// </summary>
		public void OnDragStart(dfControl control, dfDragEventArgs dragEvent) {
			
			// scrolling 	
			
				if (!playScrollPage) {
					if (!onePageMode) {
						scrolling = true;
						currentScrollPosition = scrollPages.ScrollPosition.x;
					}
				}
			
		}
		
		
		
		public void DispatchEvent(EVENTS.GameEvent e)  {
			
			// Only events whose target equals this class name, "CGuiApplication", are handled.
			if (e.target == this.GetType().Name)
				switch (e.gameEvent) {
				case EVENTS.GameEventType.Open: openApplicationPanel(); break;
				case EVENTS.GameEventType.Close: closeApplicationPanel(); break;
				}
		}
		
		// From GAMES EVENTS
		public void SelectApplication( dfControl control, dfMouseEventArgs mouseEvent) {
			
			// Select Application DOI
			CDataApplication application = new CDataApplication();
			// Copies the clicked item's component data by matching names into a fresh
			// CDataApplication, which becomes the current application.
			CApplication.CurrentApplication = application.Init<CDataMonoApplication,CDataApplication>(control.GetComponent<CDataMonoApplication>());
			
			CGui.ixnoTor.application_doi = CApplication.CurrentApplication.doi;
			IxnoTor.Instance.GetComponent<CGuiChannelSelector>().GoToHighlightChannel();
			// Raising reloadTextRessource tells text holders to refresh after LoadLocal reloads
			// texts for the current language.
			IxnoTor.Instance.reloadTextRessource ++;

			CTextResources.Instance.LoadLocal(IxnoTor.Instance.currentLanguage);
			// The left menu closes unless the application asks for it to open on its own, and the
			// footer pad follows the application's isDisplayPad setting.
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
		
		public void closeApplicationPanel() { 
			panelOpen = false;
			// Turning SelectApplicationMode off undoes what loadPages switched on.
			CGui.ixnoTor.SelectApplicationMode = false;
			 TweenHideApplication.Play();
		}
	
	}
}
