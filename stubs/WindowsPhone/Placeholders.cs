// Stand-ins for namespaces of the Windows Phone 7 SDK that the app names only in using directives.

namespace System.Windows.Documents
{
    public class Run
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public static class DeviceNetworkInformation
    {
    }
}
