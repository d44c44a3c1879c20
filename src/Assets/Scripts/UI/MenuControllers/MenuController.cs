/*
 * Base class for menus, holding the MenuType set on each menu.
 */
using UnityEngine;

public class MenuController : MonoBehaviour
{
	public MenuType MenuType;
}
