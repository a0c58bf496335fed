/*
 * A callback type with no parameters and no return value.
 */
namespace TE
{
    public delegate void NoParametersDelegate();
}
