// Stand-in: CoSdkReceiver imports the MiniJSON namespace and calls nothing in it; no package
// registry serves MiniJSON, so this file only declares the namespace.
namespace MiniJSON
{
}
