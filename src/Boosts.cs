// The namespace PauseMenu imports. Nothing the game calls lives in it, so it holds nothing.
namespace Boosts
{
}
