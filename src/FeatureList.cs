/// <summary>
/// The LED driver's memory map: the banks, the addresses and sizes within them, and the query
/// command that DynadimmerController reads the minimum level with.
/// </summary>
internal static class FeatureList
{
    internal const int DYNADIM_SCRIPT_QUERY_MIN_DIM_LEVEL = 162;

    internal const int DYNADIM_SCRIPT_SCENES_MEMORY_BANK = 206;
    internal const int DYNADIM_SCRIPT_SCENES_MEMORY_BANK_ADDR = 3;
    internal const int DYNADIM_SCRIPT_SCENE_SIZE = 4;

    internal const int DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK = 207;
    internal const int DYNADIM_SCRIPT_MIDNIGHT_LINE_MEMORY_BANK_ADDR = 3;
    internal const int DYNADIM_SCRIPT_MIDNIGHT_LINE_SIZE = 2;

    internal const int DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK = 208;
    internal const int DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_MEMORY_BANK_ADDR = 3;
    internal const int DYNADIM_SCRIPT_ON_OFF_BEHAVIOUR_SIZE = 1;
    internal const int DYNADIM_OVERRIDE_MEMORY_BANK_ADDR = 4;
    internal const int DYNADIM_OVERRIDE_MEMORY_BANK_SIZE = 1;
}
