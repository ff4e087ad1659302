/*
 * Each frame shows the privacy button and every object in btns only while at least one non-null
 * object in menu is itself active.
 */
using UnityEngine;


namespace MivoNor{
	public class ShowHide : MonoBehaviour {
		
		public GameObject[] menu;
		public GameObject[] btns;
		public GameObject privacyButton;
		bool isAnyMenuOpen;

		void Update () {
			isAnyMenuOpen = false;
			foreach ( GameObject m in menu ) {
				if ( m != null && m.activeSelf ) {
					isAnyMenuOpen = true;
				}
			}
			privacyButton.SetActive (isAnyMenuOpen);
			foreach ( GameObject m in btns ) {
				m.SetActive (isAnyMenuOpen);
			}

		}
	}
}
