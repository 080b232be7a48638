// The namespace ProgressionColorRamp imports. Its colour-ramp types (MultiColorRamp, MultiColorRampData,
// MultiColorRampInitilizer) are global, as global files use them too, so the namespace holds nothing.
namespace BudgeRenderUtils
{
}
