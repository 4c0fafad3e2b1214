// Stand-in for the ArabicSupport plugin: the game imports the namespace and uses nothing from it.
namespace ArabicSupport
{
}
