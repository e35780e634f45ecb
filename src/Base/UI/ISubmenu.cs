
/*
 * Submenu show, hide, init and deinit contract, plus navigation holder modes and four directional
 * navigation inputs.
 */
namespace Base.UI
{
    public interface ISubmenu
    {
        void Hide();

        void Show();
        
        void Init();
        
        void Deinit();
    }
    
    public enum NavigationHolderMode
    {
        None,
        Vertical,
        Horizontal,
        Grid,
        Dynamic
    }

    public enum NavigationInput
    {
        Right, Left, Up, Down
    }
}
