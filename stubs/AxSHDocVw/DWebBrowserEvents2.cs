// STAND-IN: not the Internet Explorer ActiveX interop (AxSHDocVw). There is no IE to raise these events; the types
// only let the handlers that name them compile (BSOInternetFiler). Built into Syvetix.dll.
namespace AxSHDocVw
{
    public class DWebBrowserEvents2_DocumentCompleteEvent
    {
    }

    public class DWebBrowserEvents2_NavigateComplete2Event
    {
    }

    public class DWebBrowserEvents2_NewWindow2Event
    {
        public bool cancel;
    }
}
