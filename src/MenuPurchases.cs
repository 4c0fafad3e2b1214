/*
 * Shows world purchase offers in the main menu for the current world. UpdateState runs on every
 * enable. It first hides all offers and backgrounds, then picks a DisplayMode from the current
 * world and the World2 and World3 purchase flags. It activates two or three offers, moves them
 * onto the slots of ItemPositions2 or ItemPositions3, and turns on the matching background.
 */
using UnityEngine;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.Common.Shop;
using Assets.Scripts.MainMenu;
using Assets.Scripts.Managers;

public class MenuPurchases : Singleton<MenuPurchases> {

    public GameObject world2;
    public GameObject world3;
    public GameObject world2and3;
    public GameObject WorldsAll;


    public GameObject BackGround2;
    public GameObject BackGround3;

    public Transform[] ItemPositions2;
    public Transform[] ItemPositions3;

    public enum DisplayMode
    {
        Hidden,

        Get1TalesOnWorld2,
        Get2TalesOnWorld2,

        Get1TalesOnWorld3,
        Get2TalesOnWorld3
    };
	
    
    private void OnEnable()
    {
        UpdateState();

    }

    public void UpdateState()
    {
        HideAll();

        var mode = DisplayMode.Hidden;

        var world = MainMenuManager.instance.CurrentWorld;

        var isPurchased2 = Seller.IsPurchased(Product.World2);
        var isPurchased3 = Seller.IsPurchased(Product.World3);
        
        if (world < 1 || world > 2 || (isPurchased2 && isPurchased3))
        {
            mode = DisplayMode.Hidden;
        }

        // World 1 offers world 2. If World3 is owned, two offers are shown; for example, world2
        // goes to ItemPositions2[0] and WorldsAll to ItemPositions2[1]. Otherwise world2and3 is
        // added as a third offer.
        if( world == 1)
        {
            mode = isPurchased3 ? DisplayMode.Get1TalesOnWorld2 : DisplayMode.Get2TalesOnWorld2;
        }

        // World 2 mirrors this for world 3, based on whether World2 is owned.
        if (world == 2)
        {
            mode = isPurchased2 ? DisplayMode.Get1TalesOnWorld3 : DisplayMode.Get2TalesOnWorld3;
        }
        // Any other world leaves the mode at Hidden, so only the effect of HideAll remains.
        // Two-offer modes need two ItemPositions2 slots, and three-offer modes need three
        // ItemPositions3 slots.
        switch (mode)
        {
            case DisplayMode.Get1TalesOnWorld2:
            {
                BackGround2.SetActive(true);

                ActivateItem(world2, ItemPositions2[0]);
                ActivateItem(WorldsAll, ItemPositions2[1]);
            }
            break;
            case DisplayMode.Get2TalesOnWorld2:
            {
                ActivateItem(world2, ItemPositions3[0]);
                ActivateItem(world2and3, ItemPositions3[1]);
                ActivateItem(WorldsAll, ItemPositions3[2]);
                
                BackGround3.SetActive(true);
            }
            break;
            case DisplayMode.Get1TalesOnWorld3:
            {
                ActivateItem(world3, ItemPositions2[0]);
                ActivateItem(WorldsAll, ItemPositions2[1]);
                
                BackGround2.SetActive(true);
            }
            break;
            case DisplayMode.Get2TalesOnWorld3:
            {
                ActivateItem(world3, ItemPositions3[0]);
                ActivateItem(world2and3, ItemPositions3[1]);
                ActivateItem(WorldsAll, ItemPositions3[2]);
                
                BackGround3.SetActive(true);
            }
            break;

        }
    }

    private void HideAll()
    {
        world2.SetActive(false);
        world3.SetActive(false);
        world2and3.SetActive(false);
        
        WorldsAll.SetActive(false);
        
        
        BackGround2.SetActive(false);
        BackGround3.SetActive(false);
    }

    /// <summary>
    /// Only the world position is copied from the slot; rotation and scale stay as they were.
    /// </summary>
    private void ActivateItem(GameObject gameObj, Transform transPos)
    {
        gameObj.SetActive(true);
        gameObj.transform.position = transPos.position;
    }
}
