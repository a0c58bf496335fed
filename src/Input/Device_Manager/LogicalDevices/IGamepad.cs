using AdvanceMath;

namespace TE.Input.Device_Manager.LogicalDevices
{
}
