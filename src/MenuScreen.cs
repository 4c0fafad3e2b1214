/*
 * Controls the main menu HUD in three modes. INITIAL shows play, settings and more games; GLOBAL
 * shows world navigation, gallery, gem counter, back and the lock state of the current world;
 * DETAIL shows only back. Setup must run before use: it prepares the buttons and subscribes to
 * popup open and close, while Awake subscribes the back key and the gem counter, and OnDestroy
 * removes all four. Opening a popup hides the HUD, and closing the last one restores it for
 * MainMenuManager.CurrentMode.
 */
using Assets.Scripts.Common.Analytics.Events;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.PSDK;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.Gui.Common;
using Assets.Scripts.MainMenu;
using Assets.Scripts.Gui.Popups.Common;
using UnityEngine;
using Eon.Gui;
using Assets.Scripts.Gui.Popups;
using Assets.Scripts.MainMenu.Camera;
using Assets.Scripts.Managers;

public class MenuScreen : Singleton<MenuScreen>
{
    //main screen
    public Eon.Gui.Button prevButton;
    public Eon.Gui.Button nextButton;
    public Eon.Gui.Button backButton;
    public Eon.Gui.Button galleryButton;

    public GameObject PurchItems;
    public Eon.Gui.Button downloadButton;

    #region bottom button
    public Eon.Gui.Button playButton;
    public Eon.Gui.Button settingsButton;
    public Eon.Gui.Button moreGamesButton;
    #endregion

    public GameObject gemCounterGO;

    public TextMesh tapText;
    public TextMesh downloadText;

    public GameObject tapHand;
    private Animator _fingerAnimator;

    /// <summary>
    /// True after HideGui and false after ShowGui; while it is true, the tap hand and the purchase
    /// items stay off.
    /// </summary>
    private bool _hided;

    public void Setup()
    {
        prevButton.Setup();
        nextButton.Setup();
        galleryButton.GetComponent<Eon.Gui.Button>().Setup();
        gemCounterGO.GetComponentInChildren<Eon.Gui.Button>().Setup();

        downloadButton.GetComponent<Eon.Gui.Button>().Setup();

        playButton.GetComponent<Eon.Gui.Button>().Setup();
        settingsButton.GetComponent<Eon.Gui.Button>().Setup();
        tapText.text = LocaleManager.GetText("tap_to_start");
        tapText.GetComponent<Eon.Gui.Button>().Setup();

        _fingerAnimator = tapHand.GetComponent<Animator>();
        _fingerAnimator.speed = 0.7f;

        moreGamesButton.GetComponent<Eon.Gui.Button>().Setup();
        // More games starts enabled only if the service reports it ready.
        moreGamesButton.SetEnable(PsdkServices.MoreGamesReady);

        PopupManager.PopupOpened += OnPopupOpened;
        PopupManager.PopupClosed += OnPopupClosed;
    }

    public void ShowGui(MenuMode mode)
    {
        // Everything is hidden and _hided is cleared before the mode's elements are shown, because
        // ShowTapHand and UpdateWorldsLocks check _hided.
        HideGui();
        _hided = false;
        
        switch (mode)
        {
            case MenuMode.INITIAL:
                ShowMainButtons(true);
                break;
            case MenuMode.GLOBAL:
                ShowNavigationButtons(true);
                ShowGalleryButton(true);
                ShowShopButton(true);
                ShowBackButton(true);
                UpdateWorldsLocks();
                break;
            case MenuMode.DETAIL:
                ShowBackButton(true);
                // DETAIL keeps the download button and tap hand off explicitly, leaving only the
                // back button.
                ShowDownloadButton(false);
                ShowTapHand(false);
                break;
        }

        // Text sizes are updated after every mode switch.
        TextMeshScallerManager.instance.UpdateTextSizeMulti();

    }

    public void HideGui()
    {
        _hided = true;

        ShowBackButton(false);
        ShowNavigationButtons(false);
        ShowGalleryButton(false);
        ShowShopButton(false);
        ShowMainButtons(false);
        ShowPurchItems(false);

        ShowDownloadButton(false);
        ShowTapHand(false);

        tapText.gameObject.SetActive(false);
    }

    private void OnPopupOpened()
    {
        // Ignored while the HUD is already hidden, so a second popup does not hide it again.
        if (_hided)
        {
            return;
        }
        HideGui();
    }

    private void OnPopupClosed()
    {
        // Restores the HUD only when it is hidden and no popup is still open. For example, closing
        // one of two stacked popups does nothing.
        if (!_hided)
        {
            return;
        }

        if (PopupManager.IsAnyPopupOpened)
        {
            return;
        }
        ShowGui(MainMenuManager.CurrentMode);
    }

    private void UpdateWorldsLocks()
    {
        int world = MainMenuManager.instance.CurrentWorld;
        var isPurchased = false;
        var isDownloaded = false;

        if (world >= 0)
        {
            // isPurchased is true when Seller reports the world as not purchased. Readiness is
            // checked for world + 1, so world 0 asks ResourceManager about 1.
            isPurchased = !Seller.IsWorldPurchased(world);
            isDownloaded = ResourceManager.IsWorldReady(world + 1);
        }

        // All lock elements are cleared first, so a negative world or INITIAL mode leaves them
        // off.
        ShowDownloadButton(false);
        ShowPurchItems(false);
        ShowTapHand(false);
        tapText.gameObject.SetActive(false);
        
        if (world < 0 || MainMenuManager.CurrentMode == MenuMode.INITIAL)
            return;

        // Priority: purchase offers come first and hide back and gallery, then the download button
        // when the world is not ready, otherwise the tap hand.
        if (isPurchased)
        {
            ShowBackButton(false);
            ShowGalleryButton(false);
            ShowPurchItems(!_hided);
        }
        else if (!isDownloaded)
        {
            ShowDownloadButton(true);
        }
        else
        {
            ShowTapHand(true);
        }
    }

    #region Show Hided Elements

    public void UpdateMenuElements()
    {
        UpdateWorldsLocks();
    }

    public void ShowMainButtons(bool show)
    {
        playButton.SetEnable(show);
        settingsButton.SetEnable(show);
        // More games is left untouched when the service is not ready, so hiding does not reach it
        // either.
        if (PsdkServices.MoreGamesReady)
            moreGamesButton.SetEnable(show);
    }

    public void UpdateMoreGamesState()
    {
        // Refreshes more games only in INITIAL mode while the HUD is visible.
        if (MainMenuManager.CurrentMode == MenuMode.INITIAL && !_hided)
        {
            moreGamesButton.SetEnable(PsdkServices.MoreGamesReady);
        }
    }

    public void ShowBackButton(bool show)
    {
        backButton.SetEnable(show);
    }

    public void ShowGalleryButton(bool show)
    {
        galleryButton.SetEnable(show);
    }

    private void ShowTapHand(bool state)
    {
        // The hand and the tap text stay hidden while the camera is zoomed in, even when showing
        // is requested.
        bool inGameWorld = CameraController.instance.CurrentState == CameraController.State.ZoomIn;
        var show = !inGameWorld && state && !_hided;
        tapHand.SetActive(show);
        tapText.gameObject.SetActive(show);

        if (show)
        {
            tapText.text = LocaleManager.GetText("tap_to_start");
        }
    }

    public void ShowShopButton(bool show)
    {
        gemCounterGO.SetActive(show);
    }

    public void ShowNavigationButtons(bool show)
    {
        // Worlds run from 0 to 2: world 0 enables only next, world 2 only prev, and world 1 both.
        // Buttons left out here were already disabled by HideGui.
        if (show)
        {
            if (MainMenuManager.instance.CurrentWorld > 0)
                prevButton.SetEnable(true, true);

            if (MainMenuManager.instance.CurrentWorld < 2)
            {
                nextButton.SetEnable(true, true);
            }
        }
        else
        {
            prevButton.SetEnable(false, true);
            nextButton.SetEnable(false, true);
        }
    }

    private void ShowPurchItems(bool state)
    {
        PurchItems.SetActive(state);
    }

    private void ShowDownloadButton(bool show)
    {
        downloadButton.SetEnable(show);

        if (!show)
            return;

        // The localized label is set only when the button is shown.
        downloadText.text = LocaleManager.GetText("menu_download");
    }
    #endregion


    #region Callbacks

    private static void ShowShop()
    {
        MainMenuManager.instance.ShowShop();
        Monetization.GemShopOpenedBy openedBy = Monetization.GemShopOpenedBy.Plus;
        int worldNum = MainMenuManager.instance.CurrentWorld;
        // Reports the opening to analytics with the Plus opener and the current world number.
        Monetization.GemsShopOpenedFromMenu(openedBy, worldNum);
    }

    private void OnBack()
    {
        MainMenuManager.instance.OnBack();
    }

    private void BackButtonHandler()
    {
        // An active PsdkServices location takes the back press first; otherwise the press is
        // ignored while a popup is open or the HUD is hidden.
        if (PsdkServices.isAnyLocationDisplaying)
        {
            PsdkServices.OnBackPressed();
            return;
        }

        if (PopupManager.IsAnyPopupOpened || _hided)
        {
            return;
        }

        switch (MainMenuManager.CurrentMode)
        {
            case MenuMode.DETAIL:
            case MenuMode.GLOBAL:
                OnBack();
                break;
            
            case MenuMode.INITIAL:
            {
                // In INITIAL mode, back quits the application only when the menu controls are
                // enabled.
                if (MainMenuManager.instance.ControlsEnabled)
                {
                    Debug.LogWarning("Application.Quit called!!!");
                    Application.Quit();
                }

                break;
            }
        }
    }

    private void OnPrev()
    {
        MainMenuManager.instance.OnPrev();
    }

    private void OnNext()
    {
        MainMenuManager.instance.OnNext();
    }

    private void OnGallery()
    {
        MainMenuManager.instance.OnGallery();
    }

    private void OnSettings()
    {
        PopupManager.Open<Settings>(null);
    }

    private void OnPlayGame()
    {
        MainMenuManager.instance.OnPlay();
    }

    private void OnDownloadWorld()
    {
        MainMenuManager.instance.OnDownload();
    }

    private void OnMoreGames()
    {
        // Does nothing without an internet connection.
        if (!Utils.HasInternet(true))
        {
            return;
        }

        PsdkServices.ShowAppShelf();
    }
    #endregion

    private void Awake()
    {
        GemCounter.AddButtonClickedEvent += ShowShop;
        InputManager.BackButtonPressedEvent += BackButtonHandler;
    }

    private void OnDestroy()
    {
        InputManager.BackButtonPressedEvent -= BackButtonHandler;

        GemCounter.AddButtonClickedEvent -= ShowShop;
        // The popup handlers added in Setup are removed here as well; removing handlers that were
        // never added has no effect.
        PopupManager.PopupOpened -= OnPopupOpened;
       PopupManager.PopupClosed -= OnPopupClosed;
    }

    private void OnApplicationPause(bool pause)
    {
        // Only the move to background is reported, with the MainMenu screen name.
        if (!pause)
            return;

        General.AppClosed("MainMenu");
    }
}
