using System.Collections.Generic;

namespace IXNOTOR
{
	/// <summary>
	/// Last error text of each web action. IsError hands an error over once (so a later success of the
	/// same action is not seen as failed); its text stays readable as the last error.
	/// </summary>
	public class CError
	{
		private static CError _instance;
		public static CError Instance { get { return _instance ?? (_instance = new CError()); } }

		private Dictionary<string, string> errors = new Dictionary<string, string>();
		private string lastError = string.Empty;

		public void PushError(string message, string action)
		{
			errors[action] = lastError = message;
		}

		public void PushJSonError(string json, string action)
		{
			Dictionary<string, object> j = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			PushError(j != null && j.ContainsKey("error") ? CTextResources.Instance.getError(j["error"] as string) : getErrorMessage(ErrorID.ERROR_server), action);
		}

		public bool IsError(string action)
		{
			if (!errors.ContainsKey(action))
				return false;
			lastError = errors[action];
			errors.Remove(action);
			return true;
		}

		public void ResetError(string action)
		{
			errors.Remove(action);
		}

		public string getErrorMessage(string action)
		{
			return errors.ContainsKey(action) ? errors[action] : lastError;
		}

		public string getErrorMessage(ErrorID error)
		{
			return CTextResources.Instance.getError(error);
		}
	}
}
