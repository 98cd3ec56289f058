// Stand-in for UASoftware.Native (the OS window of the player): title and maximised state are kept as plain state.
namespace UASoftware.Native
{
    public interface IWindow
    {
        void Maximize();
    }
}

namespace UASoftware.Native.WinApi
{
    public class UnityWindow : IWindow
    {
        public UnityWindow()
        {
            Current = this;
        }

        // The last window created (for tests).
        public static UnityWindow Current { get; private set; }

        public string Title { get; set; }

        public bool IsMaximized { get; private set; }

        public void Maximize()
        {
            IsMaximized = true;
        }
    }
}
