/*
 * Bit masks for REVERB_CHANNELPROPERTIES.Flags, one per reverb instance; DEFAULT equals INSTANCE0,
 * so default properties address the first instance.
 */
namespace FMOD
{
    public struct REVERB_CHANNELFLAGS
    {
        public const uint INSTANCE0      = 0x00000010;
        public const uint INSTANCE1      = 0x00000020;
        public const uint INSTANCE2      = 0x00000040;
        public const uint INSTANCE3      = 0x00000080;

        public const uint DEFAULT        = 0x00000010;
    }
}
