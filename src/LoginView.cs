/*
 * Runs the login screen: on start it hides the top bar, join, terms and privacy parts, then
 * getCookie asks the server for the logged-in user. getCookie takes the session cookie and CSRF
 * token from the reply and opens the main view at once when the saved token still matches. logIn
 * posts the email and password as JSON with that cookie and token, and SendResetPass posts the
 * reset email as a form, so both rely on getCookie having read a cookie first. The other methods
 * show or hide panels.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Text;

using IxviVio;

public class LoginView : IxviVioView {

	public GameObject join;
	public GameObject terms;
	public GameObject privacy;
	public GameObject topBarLine;
	public GameObject topBarMenuIcon;
	public VerticalLayoutGroup layout1;
	public VerticalLayoutGroup layout2;

	public InputField email;
	public InputField password;

	string csrftoken;
	string setCookie;

	public GameObject loginError;

	public GameObject forgotPassForm;
	public InputField emailForgotPass;
	public GameObject dontWorry;

	private string loginToken;
	// Use this for initialization
	void Start () {
		// The token saved at the last run; getCookie compares it with the one the server gives
		// now.
		if (PlayerPrefs.HasKey ("LoginToken") && PlayerPrefs.GetString ("LoginToken") != null) {
			loginToken = PlayerPrefs.GetString ("LoginToken");
		}
		join.SetActive (false);
		terms.SetActive (false);
		privacy.SetActive (false);
		topBarLine.SetActive (false);
		topBarMenuIcon.SetActive (false);

		StartCoroutine (getCookie());

	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void loginAction(){
		StartCoroutine (logIn ());
	}

	IEnumerator getCookie() {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        if (PlayerPrefs.HasKey("LoginCookie") && PlayerPrefs.GetString("LoginCookie") != null)
        {
            headers["Cookie"] = PlayerPrefs.GetString("LoginCookie");
        }

		// The saved cookie, if there is one, goes with the request so the server can recognise an
		// existing session.
		WWW www = new WWW (ServerProtocol.urlBase + "backend/auth/getUserLogged/", null, headers);
		yield return www;

		Dictionary<string, string> dict = www.responseHeaders;
		print ("HEADERS: ");
		// Without a Set-Cookie header the cookie that was sent stays in use; with neither, as on a
		// first launch offline, there is no token to take.
		if (!dict.TryGetValue ("SET-COOKIE", out setCookie) && !headers.TryGetValue ("Cookie", out setCookie))
			yield break;
		ServerProtocol.Instance.setCookie = setCookie;

		// The cookie is split on ';' and the last part mentioning csrftoken is kept. For example,
		// "csrftoken=k1; Path=/" gives "csrftoken=k1" and then the token k1.
		string[] cookieParts = setCookie.Split (";" [0]);
		csrftoken = string.Empty;
		foreach (string item in cookieParts) {
			if (item.Contains ("csrftoken")) {
				csrftoken = item;
			}
		}

		string[] tokenParts = csrftoken.Split ("=" [0]);
		// Takes the text after the first '='; a cookie with no csrftoken part gives an empty token.
		csrftoken = tokenParts.Length > 1 ? tokenParts [1] : string.Empty;
		ServerProtocol.Instance.csrftoken = csrftoken;

		// The main view opens without asking for credentials only when the token saved at the last
		// run is back and the server answers with the user logged in on it.
		Hashtable user = JSON.JsonDecode (www.text) as Hashtable;
		if (loginToken == csrftoken && user != null && user ["id"] != null)
        {
            topBarLine.SetActive(true);
            topBarMenuIcon.SetActive(true);
            ServerProtocol.Instance.loadingBG.SetActive(true);
            yield return new WaitForEndOfFrame();
            Delete();
            CreateView("OportunitiesView");
        }

		// Whenever a cookie was found, the token and cookie are saved, for the comparison and the
		// Cookie header on the next run.
		PlayerPrefs.SetString("LoginToken", csrftoken);
        PlayerPrefs.SetString("LoginCookie", setCookie);
	}

	IEnumerator logIn()
	{
		// Nothing is sent if either field is empty, and any request error shows the login error
		// panel.
		if (email.text != string.Empty && password.text != string.Empty)
		{
			string paramsLogin = JsonUtility.ToJson(new LoginClass { email = email.text, password = password.text });
			byte[] bArray = Encoding.UTF8.GetBytes(paramsLogin);
			
			// The Cookie and X-CSRFToken values are the ones getCookie stored in setCookie and
			// csrftoken.
			Dictionary<string, string> headers = new Dictionary<string, string> ()
            {
                { "Cookie",  setCookie},
				{ "X-CSRFToken", csrftoken},
				{"Content-Type", "application/json;charset=utf-8"},
				{"Referer", ServerProtocol.urlBase + "landing"}
            };
			print ("1");
			foreach (KeyValuePair<string, string> item in headers) {
				print (item.Key);
			}
			// Passing a body makes WWW send a POST.
			WWW www = new WWW(ServerProtocol.Instance.urlLogin, bArray, headers);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
	        {
				print(www.error);
				ActivateLoginError(true);
			}
			else
	        {
				print("Login successfull");
				print(www.text);
				ServerProtocol.Instance.loadingBG.SetActive(true);
				yield return new WaitForEndOfFrame();
				Login();
			}
		}
	}

	/// <summary>
	/// Opening the form clears any email left from before.
	/// </summary>
	public void ActivateForgotPass(bool action){
		forgotPassForm.SetActive (action);
		if (action) {
			emailForgotPass.text = string.Empty;
		}
	}

	/// <summary>
	/// Hiding the confirmation also hides the reset form behind it.
	/// </summary>
	public void ActivateDontWorry(bool action){
		dontWorry.SetActive (action);
		if (!action) {
			ActivateForgotPass (false);
		}
	}

	public void ActivateLoginError(bool action){
		loginError.SetActive (action);
	}


	[System.Serializable]
	class LoginClass
    {
		public string email;
        public string password;
    }

	public void ResetPassword(){
		StartCoroutine (SendResetPass());
	}

	[System.Serializable]
	class ForgotPassClass
    {
		public string email;
    }

	IEnumerator SendResetPass(){
		if (emailForgotPass.text != string.Empty)
		{
			WWWForm form = new WWWForm();
			string paramsForgot = JsonUtility.ToJson(new ForgotPassClass { email = emailForgotPass.text});
			byte[] bArray = Encoding.UTF8.GetBytes(paramsForgot);
			form.AddField("email", emailForgotPass.text);

			Dictionary<string, string> headers = new Dictionary<string, string> ()
            {
                { "Cookie",  setCookie},
				{ "X-CSRFToken", csrftoken},
				{"Content-Type", "application/x-www-form-urlencoded"},
				{"Referer", ServerProtocol.urlBase + "landing"}
            };

			foreach (KeyValuePair<string, string> item in headers) {
				print (item.Key);
			}
			// Sends the form with the session cookie and CSRF token. On success the confirmation
			// panel is shown, and the request is disposed either way.
			UnityWebRequest www = UnityWebRequest.Post(ServerProtocol.Instance.urlForgotPass, form);
			www.SetRequestHeader ("Cookie",  setCookie);
			www.SetRequestHeader ("X-CSRFToken", csrftoken);
			www.SetRequestHeader ("Content-Type", "application/x-www-form-urlencoded");
			yield return www.Send();
			if (!string.IsNullOrEmpty(www.error))
	        {
				print(www.error);
			}
			else
	        {
				print(www);
				ActivateDontWorry(true);
			}
			www.Dispose();
		}
	}

	public void JoinButton(bool value)
	{
		Application.OpenURL("https://www.community.example/");
	}

	/// <summary>
	/// Removes this view and opens the opportunities view with the top bar shown.
	/// </summary>
	public void Login()
	{
		topBarLine.SetActive(true);
		topBarMenuIcon.SetActive(true);
		Delete();
		CreateView("OportunitiesView");
	}

	/// <summary>
	/// The layout is rebuilt at once so the group resizes in the same frame the panel is shown or
	/// hidden.
	/// </summary>
	public void TermsButton(bool value)
	{
		terms.SetActive(value);
		LayoutRebuilder.ForceRebuildLayoutImmediate(layout2.GetComponent<RectTransform>());
	}

	public void PrivacyButton(bool value)
	{
		privacy.SetActive(value);
		LayoutRebuilder.ForceRebuildLayoutImmediate(layout1.GetComponent<RectTransform>());
	}

}
