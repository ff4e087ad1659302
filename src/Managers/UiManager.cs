/*
 * Holds references to the HUD panels and widgets and switches them to match the player's state.
 * UpdateGui reads PlayerController.CurrentState and shows either the walking controls with the
 * crosshair or the driving controls. Each Show...Panel method hides the joystick and driving
 * canvases while its panel is open and calls UpdateGui when it closes, so the controls return in
 * the form that fits the current state. Other systems reach this class through the lazily found
 * Instance to refresh money, health bars, wanted stars and floating health numbers.
 */
using UnityEngine;
using UnityEngine.UI;
using Controllers;
using UnityStandardAssets.CrossPlatformInput;
namespace Managers{
public class UiManager : MonoBehaviour {

    static UiManager instance;
    /// <summary>
    /// Finds the scene's UiManager on first use and caches it. The result is null if the scene has
    /// none.
    /// </summary>
    public static UiManager Instance { get { 
        
                if(instance == null) {
                    instance = FindObjectOfType<UiManager>();
                }
                return instance;
        }
    }

    [Header("GUI")]
    [SerializeField]
    GameObject walkingControlPanel;
    [SerializeField]
    GameObject drivingControlPanel;
    [SerializeField]
    GameObject drivingCanvas;
    [SerializeField]
    GameObject joyCanvas;
    [SerializeField]
    GameObject attackButton;
    [SerializeField]
    GameObject useCarButton;
    [SerializeField]
    GameObject ropeButton;
    [SerializeField]
    GameObject jetpackButton;
    [SerializeField]
    GameObject crosshair;
    [SerializeField]
    GameObject defaultCrosshair;

    [SerializeField]
    Canvas canvas;

    [Header("Walking panel")]
    [SerializeField]
    Text ammoText;
    [SerializeField]
    Image weaponIconImage;

    [Header("Info panel")]
    [SerializeField]
    GameObject newMissionButton;
        [SerializeField]
    GameObject arrow;
    [SerializeField]
    Text moneyText;
    [SerializeField]
    Animator moneyAnimator;
    [SerializeField]
    Image fillHealth;
    [SerializeField]
    Image fillEnergy;
    [SerializeField]
    Image fillShield;

    [SerializeField]
    Transform floatingHpLoseTextSpawn;
    [SerializeField]
    Transform floatingHpGainTextSpawn;
    [SerializeField]
    GameObject floatingHpLoseTextPrefab;
    [SerializeField]
    GameObject floatingHpGainTextPrefab;

    [Header("Mission panel")]
    [SerializeField]
    GameObject missionPanel;
    [SerializeField]
    Text missionTitle;

    [Header("Map panel")]
    [SerializeField]
    GameObject mapPanel;
    [SerializeField]
    Text mapMissionTitle;
    [SerializeField]
    GameObject mapMissionInfoPanel;

    [Header("Shop panel")]
        [SerializeField]
    GameObject shopPanel;
    [SerializeField]
    GameObject shopButton;
    

    [Header("Lose panel")]
    [SerializeField]
    GameObject losePanel;

    [Header("Win panel")]
    [SerializeField]
    GameObject winPanel;
    [SerializeField]
    Text rewardText;

    [Header("Pause panel")]
    [SerializeField]
    GameObject pausePanel;

    [Header("Weapon panel")]
    [SerializeField]
    GameObject weaponPanel;

    PlayerController playerController;

    [SerializeField]
    private ButtonCooldown[] btnCooldowns;

    [SerializeField]
    Sprite starOffSprite;
    [SerializeField]
    Sprite starOnSprite;
    [SerializeField]
    Image[] starsImages;

    void Start()
    {
        playerController = FindObjectOfType<PlayerController>();
    }

    public void UpdateGui()
    {
        // Finds the player again when the cached reference is missing, for example if this runs
        // before Start or after the player object was destroyed.
        if (playerController == null) playerController = FindObjectOfType<PlayerController>();

        // Only the Walking and Driving states show controls. Any other state hides all five
        // objects.
        walkingControlPanel.SetActive(playerController.CurrentState == PlayerController.State.Walking);
        drivingControlPanel.SetActive(playerController.CurrentState == PlayerController.State.Driving);
        drivingCanvas.SetActive(playerController.CurrentState == PlayerController.State.Driving);
        joyCanvas.SetActive(playerController.CurrentState == PlayerController.State.Walking);
        crosshair.SetActive(playerController.CurrentState == PlayerController.State.Walking);

    }

    /// <summary>
    /// This overload only toggles whether the button can be pressed. The int overload below starts
    /// a cooldown instead.
    /// </summary>
    public void AttackButton(bool active)
    {
        attackButton.GetComponent<Button>().interactable = active;
    }

    public void UseCarButton(bool active)
    {
        useCarButton.SetActive(active);
    }
    public void HideControls(){
        joyCanvas.SetActive(false);
        drivingCanvas.SetActive(false);
    }
    /// <summary>
    /// The aiming crosshair and the default crosshair exclude each other: enabling one hides the
    /// other. pos is treated as a screen point, because CrosshairRay later casts from it through
    /// the main camera.
    /// </summary>
    public void CrosshairPos(Vector3 pos, bool enable = true)
    {
        crosshair.SetActive(enable);
        crosshair.transform.position = pos;
        defaultCrosshair.SetActive(!enable);
    }

    /// <summary>
    /// Returns false with a default ray whenever the crosshair is hidden, which UpdateGui does
    /// outside the Walking state. Callers must check the result before using ray.
    /// </summary>
    public bool CrosshairRay(out Ray ray)
    {
        ray = new Ray();
        if (!crosshair.activeInHierarchy) return false;
        ray = Camera.main.ScreenPointToRay(crosshair.transform.position);
        return true;
    }

    /// <summary>
    /// type indexes btnCooldowns directly, so it must be less than the array's length.
    /// </summary>
    public void AttackButton(int type)
    {
        btnCooldowns[type].StartCooldown();
    }

    public void UpdateInfoPanel()
    {
        if (playerController == null) playerController = FindObjectOfType<PlayerController>();

        moneyText.text = GameManager.Money.ToString();
        // Each bar fills to the current value divided by its maximum. Image.fillAmount clamps the
        // result to the 0 to 1 range.
        fillHealth.fillAmount = playerController.Health / playerController.HealthMax;
        fillEnergy.fillAmount = playerController.Energy / playerController.EnergyMax;
        fillShield.fillAmount = playerController.Shield / playerController.ShieldMax;
    }

    public void MoneyChangeAnim()
    {
        moneyAnimator.SetTrigger("Animate");
    }
    public void HealthChangeAnim(int amount){
        // Zero counts as a gain. An amount of 0 or more uses the gain prefab and spawn point with
        // green text; a negative amount uses the loss ones with red text. The fields are set right
        // after Instantiate, before FloatingText.Start reads them.
        GameObject go = Instantiate<GameObject>(amount >= 0 ? floatingHpGainTextPrefab : floatingHpLoseTextPrefab);
        // Passing false keeps the prefab's local position, so the text appears relative to the
        // spawn point instead of at its world coordinates.
        go.transform.SetParent(amount >= 0 ? floatingHpGainTextSpawn : floatingHpLoseTextSpawn, false);
        FloatingText txt = go.GetComponent<FloatingText>();
        txt.isRed = amount < 0;
        txt.text = amount.ToString();
    }

    public void ShowPausePanel(bool show)
    {
        pausePanel.SetActive(show);
        if (show) {
            joyCanvas.SetActive(false);
            drivingCanvas.SetActive(false);
        } else {
            // Closing the pause panel logs the resume event and restores the controls for the
            // current state.
            LANRIDORFlurry.Instance.pSetEventStr("Tap Resume PW");
            UpdateGui();
        }
    }

    public void ShowLosePanel(bool show)
    {
        losePanel.SetActive(show);
        if (show) {
            joyCanvas.SetActive(false);
            drivingCanvas.SetActive(false);
        } else {
            UpdateGui();
        }
    }

    public void ShowWinPanel(bool show)
    {
        winPanel.SetActive(show);
        // The reward text is refreshed both when the panel opens and when it closes.
        rewardText.text = MissionManager.Instance.Reward.ToString();
        if (show)
        {
            joyCanvas.SetActive(false);
            drivingCanvas.SetActive(false);
        }
        else
        {
            UpdateGui();
        }
    }

    public void ShowShopPanel(bool show)
    {
        shopPanel.SetActive(show);
        if (show)
        {
            joyCanvas.SetActive(false);
            drivingCanvas.SetActive(false);
        }
        else
        {
            UpdateGui();
        }
    }

    public void ShowShopButton(bool show)
    {
        shopButton.SetActive(show);
    }

    public void ShowNewMissionButton(bool show)
    {
        newMissionButton.SetActive(show);
    }

    public void ShowMissionPanel(bool show)
    {
        missionPanel.SetActive(show);
        // The title reads, for example, "Mission: 3", and it is refreshed on both open and close.
        missionTitle.text = "Mission: " + MissionManager.Instance.MissionNumber;
        if (show) {
            joyCanvas.SetActive(false);
            drivingCanvas.SetActive(false);
        } else {
            UpdateGui();
        }
    }

    public void ChangeWantedLevel(int lvl)
    {
        // Stars whose index is below lvl get the on sprite, so lvl 2 lights the first two stars. A
        // lvl of 0 or less turns them all off.
        for (int i=0; i< starsImages.Length; i++)
        {
            if(i < lvl)
            {
                starsImages[i].sprite = starOnSprite;
            }
            else
            {
                starsImages[i].sprite = starOffSprite;
            }
        }
    }

    public void ShowMapPanel(bool show)
    {
        // Only the map panel pauses the game: timeScale is 0 while the map is open and 1 after it
        // closes.
        Time.timeScale = show ? 0 : 1;

        mapPanel.SetActive(show);
        if (show) {

            joyCanvas.SetActive(false);
            drivingCanvas.SetActive(false);
        } else {
            UpdateGui();
        }
    }

    public void ShowWeaponPanel(bool show)
    {
        weaponPanel.SetActive(show);
        if (show)
        {
            joyCanvas.SetActive(false);
            drivingCanvas.SetActive(false);
        }
        else
        {
            UpdateGui();
        }
    }

    public void ShowArrow(bool show, Transform target)
    {
        // The target is assigned before the arrow is shown. The include-inactive lookup still
        // finds the Arrow2D while the arrow is hidden.
        arrow.GetComponentInChildren<Arrow2D>(true).targetTransform = target;
        arrow.SetActive(show);
    }
}
}
