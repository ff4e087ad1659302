/*
 * Star rating widget. RateAsButton lights the first n of five stars, then opens either a feedback
 * mail or a store page, with the feedback address chosen from the app's company name. Disabling
 * the object resets all stars to off.
 */
using UnityEngine;

public class RateAs : MonoBehaviour {

	/// <summary>
	/// Both arrays need five entries, as the loops index up to 4, and RateAsButton expects n from 0
	/// to 5.
	/// </summary>
	public GameObject[] starsOn;
	public GameObject[] starsOff;
	
	//Change to your own e-mail address
	private string email = "contact01@mail.example";

	//Starts when object is not active in hierarchy 
	void OnDisable()
	{
		for(int i = 0; i < 5;i++)
		{
			starsOn[i].SetActive(false);
			starsOff[i].SetActive(true);
		}
	}

	void Awake ()
	{
			// Replaces the default with the looked-up address, which is empty for an unlisted
			// company.
			email = GetEmail();
	}
	
	/// <summary>
	/// Lowercases the company name and strips spaces before matching, so "Some Name" is compared as
	/// "somename"; unlisted names give an empty string.
	/// </summary>
	string GetEmail()
	{
		string companyName = Application.companyName;
		companyName = companyName.ToLower ().Replace (" ", string.Empty);
		switch (companyName) 
		{
			case "dorsatix":
				companyName = "contact02@mail.example"; 
				break; 
			case "talnedex":
				companyName = "contact03@mail.example"; 
				break; 
			case "talnelor":
				companyName = "contact04@mail.example"; 
				break; 
			case "dalbevex":
				companyName = "contact05@mail.example"; 
				break; 
			case "fensazo":
				companyName = "contact06@mail.example"; 
				break; 
			case "zendevex":
				companyName = "contact07@mail.example"; 
				break; 
			case "briberio":
				companyName = "contact08@mail.example"; 
				break; 
			case "lanridor":
				companyName = "contact01@mail.example"; 
				break; 
			case "norrotec":
				companyName = "contact09@mail.example"; 
				break; 
			case "fenvivo":
				companyName = "contact10@mail.example"; 
				break; 
			case "valdatix":
				companyName = "contact11@mail.example"; 
				break; 
			case "galnonor":
				companyName = "contact12@mail.example"; 
				break; 
			case "torsavia":
				companyName = "contact13@mail.example"; 
				break; 
			case "branotor":
				companyName = "contact14@mail.example"; 
				break; 
			case "ixsaro":
				companyName = "contact15@mail.example"; 
				break; 
			case "melleto":
				companyName = "contact16@mail.example"; 
				break; 
			case "calrolor":
				companyName = "contact17@mail.example"; 
				break; 
			case "dralevan":
				companyName = "contact18@mail.example"; 
				break; 
			default :
				companyName = string.Empty;
				break;
			}
			return companyName;
	}
	
	/// <summary>
	/// Sets the rate as button.
	/// </summary>
	public void RateAsButton(int n){
		// Lights the first n stars and turns off the rest; n = 3 lights stars 0 to 2 and clears 3
		// and 4.
		for (int i = 0; i < n; i++) {
			starsOn[i].SetActive(true);
			starsOff[i].SetActive(false);
		}
		for (int i = n; i < 5; i++) {
			starsOn[i].SetActive(false);
			starsOff[i].SetActive(true);
		}
		// In the first branch a rating under 4 opens a mail draft to GetEmail's address, with the
		// product name as subject and the rating in the body, and 4 or more opens the store
		// listing for the bundle identifier.
		if(Application.companyName != "ValnoNix" && Application.companyName != "ValnoNix")
		{
			//rating Android
			if(n<4)
			{
				Application.OpenURL("mailto:"+ GetEmail() + "?subject="+ Application.productName+"&body=I rate this game at "+n); 
			}
			else
			{
				Application.OpenURL("market://details?id="+Application.bundleIdentifier);
			}
		}
		else
		{
			// This branch opens a web store page for the bundle identifier whatever the rating.
			Application.OpenURL ("http://www.amazon.com/gp/mas/dl/android?p="+Application.bundleIdentifier);
		}

	}
}
