/*
 * Keeps the navigation bar's buttons in step with the app's state and routes its clicks. Start
 * finds the panel and its two toggled buttons and subscribes to game events. Update refreshes
 * their visibility once per second, or sooner when IsDirty is set or a RefreshNavigationPanel
 * event arrives. OnClick maps each clicked control's name to the matching panel or map action.
 */
using IXNOTOR;
using EVENTS;
using UnityEngine;

public class NavigationPanel : MonoBehaviour {

	protected NavigationPanel Instance;

	private float panelRefreshPeriod = 1.0f;
	private bool isDirty = true;
	private float panelNextActionTime = 0.0f;

	private GameObject resourcesButton;
	private GameObject addButton;
	private GameObject selectGeoSoundFromMapModeButton;
	
	public bool IsDirty {
		get { return this.isDirty; }
		set { this.isDirty = value; }
	}
	
	// Use this for initialization
	void Start () {
		this.Instance = this;
		panelNextActionTime = Time.time + panelRefreshPeriod;

		GameObject panel = GameObject.Find("NavigationPanel");

		// Reading gameObject from the result throws if either child is missing from the panel.
		addButton = panel.transform.FindChild("AddGeoSound").gameObject;
		selectGeoSoundFromMapModeButton = panel.transform.FindChild("SelectGeoSoundFromMap").gameObject;

		CEvents.instance.AddListener<GameEvent>(DispatchEvent);
	}

	void OnDestroy () {
		CEvents.instance.RemoveListener<GameEvent>(DispatchEvent);
	}

	// Update is called once per frame
	void Update () {
		// The next refresh comes one period after this one, however often it was marked dirty.
		if(Time.time > panelNextActionTime || isDirty) {
			isDirty = false;
			panelNextActionTime = Time.time + panelRefreshPeriod;
			
			CUser cuser = CUser.Instance;
			if (cuser != null)
				addButton.SetActive(cuser.IsConnected);
			selectGeoSoundFromMapModeButton.SetActive(IxnoTor.Instance.SelectGeoSoundFromMapMode);
		}
	}

	public virtual void DispatchEvent(GameEvent e) {
		// Events are matched against the class name itself, so a subclass still receives events
		// addressed to NavigationPanel.
		if(e.target == typeof(NavigationPanel).Name) {
			switch(e.gameEvent) {
				case GameEventType.RefreshNavigationPanel:
					this.isDirty = true;
					break;
			}
			
		}
	}

	public void OnClick(dfControl control, dfMouseEventArgs mouseEvent) {
		// Every click first leaves marker-moving mode, even for names that do nothing here, such
		// as About and Profile.
		IxnoTor.Instance.StopMovingMarkerMode();
		switch (control.name) {
			case "About":
			break;
			
			case "Legal":
				IxnoTor.Instance.GetComponent<CGuiLegalInfo>().OpenPanel();
			break;
			
			case "Agreement" :
				IxnoTor.Instance.GetComponent<CGuiAgreement>().OpenPanel();
			break;

			case "Login":
				IxnoTor.Instance.GetComponent<CGuiUser>().OpenLoginPanel();
			break;
			
			case "Logout" :
				IxnoTor.Instance.GetComponent<CGuiUser>().DoLogout();
			break;

			case "Account" :
				IxnoTor.Instance.GetComponent<CGuiUserAccount>().OpenUserAccountPanel();
			break;

			case "Profile":
			break;

			case "AddGeoSound":
				IxnoTor.Instance.GetComponent<CGuiGeoSound>().CreateGeoSound();
			break;

			case "GoToLoc" :
				UnitySlippyMap.Map.Instance.CenterOnLocation();
				break;

			case "BringToLoc" :
				double[] center = UnitySlippyMap.Map.Instance.CenterWGS84;
				// The two coordinates are passed on in the order CenterWGS84 returns them.
				GameObject.Find("IxnoTor").GetComponent<CLocation>().JumpToPosition(center[0], center[1]);
			break;

			case "SelectGeoSoundFromMap" :
				// Leaving map selection mode reopens the course panel, telling it whether a
				// current mono course exists, and then resets the course path.
				IxnoTor.Instance.SelectGeoSoundFromMapMode = false;
				CGuiSoundCourse guiCourses = IxnoTor.Instance.GetComponent<CGuiSoundCourse>();
                guiCourses.OpenSoundCoursePanel(guiCourses.CurrentMonoSoundCourse != null);
				IxnoTor.Instance.GetComponent<CGuiGeoSound>().ResetSoundCoursePath();
			break;

			case "Test":
			{
				Debug.Log("=========== TEST ===============");
			}
				break;
			
		case "ImportSDScene":
			UniFileBrowser.use.OpenFileWindow(ImportSDFile);
			break;
		}
	}

	public void test()
	{
		Debug.Log("=========== TEST ===============");
		CImageSelector.Instance.OpenSoundSelector();
	}
	
	/// <summary>
	/// Each import creates a new GameObject that carries its own SDImporter.
	/// </summary>
	void ImportSDFile( string filePath ) {
		GameObject newGameObject = new GameObject("SDImporter");
		SDImporter importer=newGameObject.AddComponent<SDImporter>();
		importer.Import(filePath);
	}
}
