/*
 * Switches the shop's tabs. SelectPanel hides every panel, shows the chosen one with its button
 * highlighted and redraws the shop gallery, and Awake opens tab 0. panels needs at least as many
 * entries as buttonsImages.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopTopPanelSwitcher : MonoBehaviour {

    [SerializeField]
    private ShopManager shop;

    public Image[] buttonsImages;
    public GameObject[] panels; 
    public Sprite activatedImage;
    public Sprite notActivatedImage;

    void Awake ()
    {
        SelectPanel(0);
    }

    public void SelectPanel(int id)
    {
        for (int i = 0; i < buttonsImages.Length; i++)
        {
            panels[i].SetActive(false);
            buttonsImages[i].sprite = notActivatedImage;
        }
        panels[id].SetActive(true);
        buttonsImages[id].sprite = activatedImage;

        shop.RefreshGallery();
    }
}
