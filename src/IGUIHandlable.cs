/// <summary>
/// Implemented by components that draw immediate-mode GUI when GUIHandler calls them from its
/// OnGUI.
/// </summary>
public interface IGUIHandlable
{
    void GUIDraw();
}
