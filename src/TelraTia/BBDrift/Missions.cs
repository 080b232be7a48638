// The namespace MegatronDialoguePanel imports. Nothing the game calls lives in it, so it holds nothing.
namespace TelraTia.BBDrift.Missions
{
}
