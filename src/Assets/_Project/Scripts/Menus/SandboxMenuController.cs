/// <summary>
/// Sandbox menu whose only action, Back, pops it off the menu stack.
/// </summary>
public class SandboxMenuController : MenuController
{
    public void Back()
    {
        MenuManager.Instance.CloseMenu();
    }
}
