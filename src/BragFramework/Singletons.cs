// The namespace EventManager imports. Nothing the game calls lives in it, so it holds nothing.
namespace BragFramework.Singletons
{
}
