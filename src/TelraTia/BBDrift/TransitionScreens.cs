// The namespace ContinueFTUXHandler imports. Nothing the game calls lives in it, so it holds nothing.
namespace TelraTia.BBDrift.TransitionScreens
{
}
