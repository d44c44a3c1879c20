/*
 * Keeps a stack of open menus under one UI parent so that only the top menu is visible. OpenMenu
 * instantiates the prefab for a MenuType, hides the previous top menu, pushes the new one and
 * records its type. CloseMenu destroys the top menu and shows the one beneath it again. Menu
 * controllers reach this manager through the static Instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// The top of the stack is the active menu; menus beneath it stay instantiated but inactive.
    /// </summary>
    private Stack<MenuController> _menuStack;
    
    [HideInInspector]
    public static MenuManager Instance;

    public Transform UITransform;
    
    [Header("Menu Prefabs")]
    public GameObject LoadingMenuPrefab;
    public GameObject MainMenuPrefab;
    public GameObject CampaignMenuPrefab;
    public GameObject SandboxMenuPrefab;
    public GameObject OptionsMenuPrefab;
    public GameObject PauseMenuPrefab;
    public GameObject CampaignCompleteMenuPrefab;
    
    [HideInInspector]
    public MenuType CurrentMenuType;

    void Awake()
    {
        Instance = this;

        // OpenMenu also creates the stack if it is called before Awake, so this only creates it
        // when it is still missing.
        if (_menuStack == null)
        {
            _menuStack = new Stack<MenuController>();
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }

    public void CloseMenu()
    {
        if (_menuStack.Count > 0)
        {
            // With Options pushed over Pause, this destroys Options, and Pause becomes the top and
            // is reactivated below.
            Destroy(_menuStack.Pop().gameObject);

            if (_menuStack.Count > 0)
            {
                var newActiveMenu = _menuStack.Peek();
                newActiveMenu.gameObject.SetActive(true);
                CurrentMenuType = newActiveMenu.MenuType;
            }
            else
            {
                CurrentMenuType = MenuType.None;
            }
        }
    }

    public void OpenMenu(MenuType type)
    {
        if (_menuStack == null)
        {
            _menuStack = new Stack<MenuController>();
        }
        
        GameObject newMenuGO = null;

        switch (type)
        {
            case MenuType.Loading:
            {
                newMenuGO = Instantiate(LoadingMenuPrefab, UITransform);
                break;
            }
            case MenuType.Main:
            {
                newMenuGO = Instantiate(MainMenuPrefab, UITransform);
                break;
            }
            case MenuType.Options:
            {
                newMenuGO = Instantiate(OptionsMenuPrefab, UITransform);
                break;
            }
            case MenuType.Pause:
            {
                newMenuGO = Instantiate(PauseMenuPrefab, UITransform);
                break;
            }
            case MenuType.Campaign:
            {
                newMenuGO = Instantiate(CampaignMenuPrefab, UITransform);
                break;
            }
            case MenuType.Sandbox:
            {
                newMenuGO = Instantiate(SandboxMenuPrefab, UITransform);
                break;
            }
            case MenuType.CampaignComplete:
            {
                newMenuGO = Instantiate(CampaignCompleteMenuPrefab, UITransform);
                break;
            }
        }

        // The previous top is hidden rather than destroyed so that CloseMenu can restore it.
        if (_menuStack.Count > 0)
        {
            _menuStack.Peek().gameObject.SetActive(false);
        }
        
        // The prefab must carry a MenuController, because its component is what gets stacked.
        _menuStack.Push(newMenuGO.GetComponent<MenuController>());

        CurrentMenuType = type;
    }
}
